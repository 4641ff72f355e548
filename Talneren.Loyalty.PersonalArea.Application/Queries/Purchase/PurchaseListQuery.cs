/*
 * Looks up the brand by code, resolves the contact from the query's identifiers, and returns that
 * contact's purchases newest first as DTOs. With a StartDate the purchases are filtered by date
 * range and paging is not applied; without one, Offset and Limit page the list. Each purchase then
 * gets its bonus charges from a separate query and a Total summed from its product amounts. A
 * missing brand or contact returns a failed Result with "brand_not_found" or "contact_not_found".
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Purchase
{
    public class PurchaseListQuery : IQuery<Result<PurchaseDto[]>>
    {
        public string Id { get; set; }
        public Guid LoyaltyId { get; set; }
        public string CardNumber { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string BrandCode { get; set; }
        public Dictionary<string, string> Ids { get; set; }
        public int Limit { get; set; }
        public int Offset { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }

    public class PurchaseListQueryHandler : IQueryHandler<PurchaseListQuery, Result<PurchaseDto[]>>
    {
        private readonly IStorage _storage;
        private readonly IBrandStorage _brandStorage;
        private readonly IContactStorage _contactStorage;

        public PurchaseListQueryHandler(IStorage storage, IBrandStorage brandStorage, IContactStorage contactStorage)
        {
            _storage = storage;
            _brandStorage = brandStorage;
            _contactStorage = contactStorage;
        }

        public Result<PurchaseDto[]> Ask(PurchaseListQuery query)
        {
            // The brand comes first because its entity is passed to FindContactId.
            var brand = _brandStorage.GetByCodeAsNoTracking(query.BrandCode);
            if (brand is null)
                return Result<PurchaseDto[]>.Fail("brand_not_found");
            var contactId = _contactStorage.FindContactId(query.LoyaltyId, query.Id, query.CardNumber, query.Phone, query.Email, brand, query.Ids);
            // Guid.Empty from FindContactId means no contact matched.
            if (contactId == Guid.Empty)
                return Result<PurchaseDto[]>.Fail("contact_not_found");
            var data = _storage.Purchase.AsNoTracking().Where(c => c.Contact.Id == contactId); // by contactId

            // With StartDate set, Offset and Limit are skipped, so the whole range is returned.
            // EndDate is applied only together with StartDate: EndDate alone falls through to the
            // paging branch and has no effect.
            if (query.StartDate.HasValue)
            {
                data = data.OrderByDescending(p => p.Date).Where(p => p.Date >= query.StartDate.Value);
                if (query.EndDate.HasValue)
                    data = data.Where(p => p.Date <= query.EndDate.Value);
            }
            else
                data = data.OrderByDescending(p => p.Date).Skip(query.Offset).Take(query.Limit);

            // ToList runs the query here. The wrapper keeps the internal purchase Id because
            // PurchaseDto.Id holds ExternalId, and the charge lookup below needs the internal key.
            var toDTO = data.Select(p => new PurchaseDtoWrapper
            {
                Purchase = new PurchaseDto
                {
                    Id = p.ExternalId,
                    Number = p.Number,
                    Date = p.Date,
                    Shop = new ShopDto { Name = p.Shop.Name, Code = p.Shop.Code },
                    Products = p.Products.Select(product => new ProductDto { Name = product.Product.Name, Amount = product.Amount, Code = product.Product.Code, Quantity = product.Quantity }).ToList(),
                    Payments = p.Payments.Select(pay => new PaymentDto
                    {
                        Amount = pay.Amount,
                        Type = (PaymentType)pay.Type,
                        BonusType = pay.BonusType != null ? pay.BonusType.Code : null,
                    }).ToList()
                },
                PurchaseId = p.Id,
                Date = p.Date
            }).ToList();
            // Each purchase issues its own BonusCharge query. Total is the sum of product line
            // amounts, not payments: lines of 100 and 50.5 give 150.5, and an empty product list
            // gives 0.
            foreach (var item in toDTO)
            {
                item.Purchase.ChargedBonuses = GetChargesForPurchase(item.PurchaseId);
                item.Purchase.Total = item.Purchase.Products.Sum(p => p.Amount);
            }
            return Result<PurchaseDto[]>.Success(toDTO.Select(p => p.Purchase).ToArray());
        }

        /// <summary>
        /// Carries a PurchaseDto together with the internal purchase key for the post-query steps.
        /// </summary>
        private struct PurchaseDtoWrapper
        {
            public PurchaseDto Purchase { get; set; }
            public Guid PurchaseId { get; set; }
            public DateTime Date { get; set; }
        }

        /// <summary>
        /// Selects charges linked to the purchase by internal Id, mapping the bonus type code and
        /// the promotion's name and description; returns an empty array when there are none.
        /// </summary>
        private ChargeBonusDto[] GetChargesForPurchase(Guid purchaseId)
        {
            return _storage.BonusCharge.AsNoTracking().Where(ch => ch.Purchase.Id == purchaseId).Select(ch => new ChargeBonusDto
            {
                Amount = ch.Amount,
                StartDate = ch.StartDate,
                FinishDate = ch.FinishDate,
                Promotion = new PromotionDto { Name = ch.Promotion.Name, Description = ch.Promotion.Description },
                Type = ch.Type.Code
            }).ToArray();
        }
    }
}
