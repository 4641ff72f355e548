/*
 * Completes a purchase, found by its external code, and charges loyalty bonuses for it. Handle
 * loads the purchase, rejects it if it is missing, canceled or already shipped, and then records
 * the shipment. It then gets the root promo group, computes bonus charges from it and logs a
 * completion event. All tracked changes are committed by one SaveChanges at the end. The steps
 * must run in this order, because the event reads the shipment date and the charges that the
 * earlier steps produce.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Common;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Services;
using Talneren.Loyalty.Processing.Application.SharedDto;
using PurchaseStatus = Talneren.Loyalty.Processing.Domain.PurchaseStatus;

namespace Talneren.Loyalty.Processing.Application.Commands.Complete
{    
    public class CompleteCommandHandler : ICommandHandler<CompleteCommand, Result<CompleteResultDto>>
    {
        private readonly IStorage _storage;
        private readonly IBonusChargeService _bonusChargeService;
        private readonly IPromotionStorage _promotionStorage;


        public CompleteCommandHandler(IStorage storage, IBonusChargeService bonusChargeService, IPromotionStorage promotionStorage)
        {
            _storage = storage;
            _bonusChargeService = bonusChargeService;
            _promotionStorage = promotionStorage;
        }

        public Result<CompleteResultDto> Handle(CompleteCommand command)
        {
            // Loads the shop, contact, promo codes and products in the same query. FirstOrDefault
            // yields null when no purchase has ExternalId equal to command.Code.
            var purchase = _storage.Purchase
                .Include(s => s.Shop)
                .Include(c => c.Contact)
                .Include(p => p.PromoCodes).ThenInclude(c => c.PromoCode)
                .Include(p => p.Products).ThenInclude(p => p.Product)
                .FirstOrDefault(p => p.ExternalId == command.Code);

            if (purchase == null)
                return Result.Fail<CompleteResultDto>("purchase_not_found");
            if (purchase.Status == PurchaseStatus.Canceled)
                return Result.Fail<CompleteResultDto>("purchase_has_been_canceled");
            // A non-default ShipmentDate counts as already confirmed, so a second completion fails
            // before any bonuses are charged again.
            if (purchase.ShipmentDate != default)
                return Result.Fail<CompleteResultDto>("purchase_already_confirmed");
            
            // Must run before SaveEvent, which reads purchase.ShipmentDate as the event date.
            purchase.Shipment(command.Date.ToUniversalTime());

            PromoGroup benefits = GetBenefits(purchase);

            IList<BonusCharge>  charges = ChargeBonuses(purchase, benefits);
                      
            SaveEvent(purchase,charges);
            
            // Nothing is committed before this call, so any earlier Fail return leaves the stored
            // data unchanged.
            _storage.SaveChanges();
            // Relies on an implicit conversion of the DTO into a successful Result. Each charge
            // needs its Promotion and Type populated for the mapping.
            return new CompleteResultDto
            {
                ChargedBonuses = charges.Select(c => new ChargeDto
                {
                    Promotion = new PromoDto { Name = c.Promotion.Name, Description = c.Promotion.Description},
                    Amount = c.Amount,
                    Type = c.Type.Code

                }).ToArray()
            };
        }
        
        

        /// <summary>
        /// Asks for the root group with confirmed set to true and attaches it to storage before it
        /// is handed to the charge service.
        /// </summary>
        private PromoGroup GetBenefits(Purchase purchase)
        {
            var activeBenefits = _promotionStorage.GetRootPromoGroup(purchase, true);

            _promotionStorage.AttachRootPromoGroup(activeBenefits.Root);
            return activeBenefits.Root;
        }

        private IList<BonusCharge> ChargeBonuses(Purchase purchase, PromoGroup benefits)
        {
            // An amount below 0.01, for example 0 or 0.005, gives an empty list. The completion
            // event is still saved, with no charges.
            if (purchase.Amount < 0.01)
                return new List<BonusCharge>();
            
            var charges = _bonusChargeService.GetChargesForPurchase(purchase, benefits);
            
            // Only a non-empty result is added to the BonusCharge set, so it is saved by the
            // caller's SaveChanges.
            if (charges.Count > 0)
            {
                _storage.BonusCharge.AddRange(charges);
            }

            return charges;
        }
        
        /// <summary>
        /// Maps each charge to a BonusChargeDto. This reads c.Promotion.Id, so each charge must
        /// have its Promotion set.
        /// </summary>
        private void SaveEvent(Purchase purchase, IList<BonusCharge> charges)
        {
            var record = new PurchaseCompletedEvent
            {
                PurchaseId = purchase.Id,
                Charges = charges.Select(c => new BonusChargeDto()
                {
                    Id = c.Id,
                    Amount = c.Amount,
                    FinishDate = c.FinishDate,
                    StartDate = c.StartDate,
                    PromotionId = c.Promotion.Id,
                    BonusTypeId = c.TypeId,
                }).ToArray(),

                Date = purchase.ShipmentDate
            };
            _storage.SaveEvent("PurchaseCompleted", record);
        }
    }
}
