/*
 * Applies purchase lifecycle events to local storage. Creation builds a purchase with its
 * payments, numbered product lines, bonus expenses and charges, and marks the promo codes it used.
 * Updates replace payments, products and expenses wherever the event supplies them, completion
 * adds bonus charges, and deletion removes the purchase. The purchase id is RecordId unless that
 * holds its default, otherwise PurchaseId, except for deletion, which matches RecordId alone.
 * Changes are committed by one SaveChanges at the end of each handler, though a placeholder
 * product is saved as soon as it is created.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Loyalty.PersonalArea.Domain;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.Purchase
{
    public class PurchaseEventHandler : IIntegrationEventHandler<PurchaseCreatedEvent>,
                                        IIntegrationEventHandler<PurchaseUpdatedEvent>,
                                        IIntegrationEventHandler<PurchaseCompletedEvent>,
                                        IIntegrationEventHandler<PurchaseDeletedEvent>
    {
        private readonly IStorage _storage;

        public PurchaseEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(PurchaseCreatedEvent @event)
        {
            var purchaseId = @event.RecordId != default ? @event.RecordId : @event.PurchaseId;

            // The handler stops if the purchase is already stored, or if its contact or shop is
            // missing; in each case the event is dropped without error.
            var purchaseExists = _storage.Purchase.Any(c => c.Id == purchaseId);
            if (purchaseExists)
            {
                return;
            }

            var contact = _storage.Contact.Find(@event.ContactId);
            if (contact is null)
            {
                return;
            }

            var shop = _storage.Shop.Find(@event.ShopId);
            if (shop is null)
            {
                return;
            }

            // Payments and products are built before the purchase because its constructor takes
            // them, while expense and charge rows need the purchase, so they are created after it.
            var payments = CreatePayments(@event.Payments);
            var products = CreateProducts(@event.Products);
            var purchase = new Domain.Purchase(purchaseId, @event.ExternalId, @event.Number, @event.Date, contact, shop, payments, products);

            _storage.Purchase.Add(purchase);

            AddExpenses(@event, purchase);

            AddCharges(@event, purchase);
            
            var promoCodes = CreatePromoCodes(@event.PromoCodes);
            UsePromocodes(promoCodes);

            _storage.SaveChanges();
        }

        /// <summary>
        /// Each expense is dated with the purchase date and tied to the purchase's contact; a null
        /// Expenses array adds nothing.
        /// </summary>
        private void AddExpenses(PurchaseCreatedEvent @event, Domain.Purchase purchase)
        {
            if (@event.Expenses is not null)
            {
                foreach (var eventExpences in @event.Expenses)
                {
                    var type = _storage.BonusType.Find(eventExpences.BonusTypeId);
                    var expence = new Domain.BonusExpense(eventExpences.Id, purchase.Contact, eventExpences.Amount, purchase.Date, type, purchase);
                    _storage.BonusExpense.Add(expence);
                }
            }
        }

        /// <summary>
        /// Charges carry their own start and finish dates and the promotion found by PromotionId; a
        /// null Charges array adds nothing.
        /// </summary>
        private void AddCharges(PurchaseCreatedEvent @event, Domain.Purchase purchase)
        {
            if (@event.Charges is not null)
            {
                foreach (var eventCharge in @event.Charges)
                {
                    var type = _storage.BonusType.Find(eventCharge.BonusTypeId);
                    var promo = _storage.Promotion.Find(eventCharge.PromotionId);
                    var charge = new Domain.BonusCharge(eventCharge.Id, purchase.Contact, eventCharge.Amount, eventCharge.StartDate, eventCharge.FinishDate, type, purchase, promo);
                    _storage.BonusCharge.Add(charge);
                }
            }
        }

        private IList<Domain.PurchaseProduct> CreateProducts(PurchaseProductDto[] eventProducts)
        {
            var items = new List<Domain.PurchaseProduct>(eventProducts.Length);
            for (var i = 1; i <= eventProducts.Length; i++)
            {
                var eventProduct = eventProducts[i - 1];

                var product = _storage.Product.Find(eventProduct.ProductId);
                if (product is null)
                {
                    product = new Domain.Product(eventProduct.ProductId, "unknown product " + eventProduct.Code, eventProduct.Code);
                    _storage.Product.Add(product);
                    _storage.SaveChanges();
                }

                var item = new Domain.PurchaseProduct(i, product, eventProduct.Quantity, eventProduct.Amount);
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Only Bonus payments look up a BonusType by BonusTypeId; every other payment type is
        /// stored with a null bonus type. The event's numeric Type is cast straight to PaymentType.
        /// </summary>
        private IList<Domain.Payment> CreatePayments(PaymentDto[] eventPayments)
        {
            var payments = new List<Domain.Payment>();

            foreach (var eventPayment in eventPayments)
            {
                if ((Domain.PaymentType)eventPayment.Type == Domain.PaymentType.Bonus)
                {
                    var type = _storage.BonusType.Find(eventPayment.BonusTypeId);
                    payments.Add(new Domain.Payment(eventPayment.Id, (Domain.PaymentType)eventPayment.Type, eventPayment.Amount, type));
                }
                else
                {
                    payments.Add(new Domain.Payment(eventPayment.Id, (Domain.PaymentType)eventPayment.Type, eventPayment.Amount, null));
                }
            }

            return payments;
        }

        /// <summary>
        /// Null or empty id arrays give an empty list, and ids with no stored promo code are left
        /// out.
        /// </summary>
        private IList<Domain.PromoCode> CreatePromoCodes(System.Guid[] promoCodeIds)
        {
            if (promoCodeIds is null || promoCodeIds.Length == 0)
            {
                return new List<Domain.PromoCode>();
            }

            return _storage.PromoCode.Where(s => promoCodeIds.Contains(s.Id)).ToList();
        }

        public void Handle(PurchaseUpdatedEvent @event)
        {
            var purchaseId = @event.RecordId != default ? @event.RecordId : @event.PurchaseId;

            // Contact is included because new expenses take purchase.Contact; an unknown purchase
            // id makes the whole update a no-op.
            var purchase = _storage.Purchase.Include(p => p.Contact).FirstOrDefault(p => p.Id == purchaseId);
            if (purchase is not null)
            {

                // Payments and products are replaced only when the event carries them; a null
                // array leaves the stored ones untouched.
                if (@event.Payments is not null)
                {
                    purchase.UpdatePayments(CreatePayments(@event.Payments));
                }

                if (@event.Products is not null)
                {
                    purchase.UpdateProducts(CreateProducts(@event.Products));
                }

                var promoCodes = CreatePromoCodes(@event.PromoCodes);
                UsePromocodes(promoCodes);

                purchase.Number = @event.Number;

                // A null Expenses array keeps the current expenses, while an empty one removes
                // them all through UpdateExpences.
                if (@event.Expenses is not null)
                {
                    UpdateExpences(@event, purchase);
                }

                _storage.SaveChanges();
            }
        }

        public void Handle(PurchaseCompletedEvent @event)
        {
            var purchaseId = @event.RecordId != default ? @event.RecordId : @event.PurchaseId;

            // Contact is loaded for the charges created below; if the purchase is not found, the
            // completion is ignored.
            var purchase = _storage.Purchase.Include(p => p.Contact).FirstOrDefault(p => p.Id == purchaseId);
            if (purchase is not null)
            {
                AddCharges(@event, purchase);
                _storage.SaveChanges();
            }
        }

        /// <summary>
        /// Replaces rather than merges: every BonusExpense whose purchase matches is removed first,
        /// then one is added per event entry, dated with the purchase date.
        /// </summary>
        private void UpdateExpences(PurchaseUpdatedEvent @event, Domain.Purchase purchase)
        {
            _storage.BonusExpense.RemoveRange(_storage.BonusExpense.Where(e => e.Purchase.Id == purchase.Id));

            foreach (var eventExpences in @event.Expenses)
            {
                var type = _storage.BonusType.Find(eventExpences.BonusTypeId);
                var expence = new Domain.BonusExpense(eventExpences.Id, purchase.Contact, eventExpences.Amount, purchase.Date, type, purchase);
                _storage.BonusExpense.Add(expence);
            }
        }

        /// <summary>
        /// Works like the created-event overload but reads Charges without a null check, so it
        /// expects the event to carry an array.
        /// </summary>
        private void AddCharges(PurchaseCompletedEvent @event, Domain.Purchase purchase)
        {
            foreach (var eventCharge in @event.Charges)
            {
                var promo = _storage.Promotion.Find(eventCharge.PromotionId);
                var type = _storage.BonusType.Find(eventCharge.BonusTypeId);
                var charge = new Domain.BonusCharge(eventCharge.Id, purchase.Contact, eventCharge.Amount, eventCharge.StartDate, eventCharge.FinishDate, type, purchase, promo);
                _storage.BonusCharge.Add(charge);
            }
        }

        /// <summary>
        /// Calls Use on each code passed in; the list comes from CreatePromoCodes, so unknown ids
        /// never reach this point.
        /// </summary>
        private void UsePromocodes(IList<Domain.PromoCode> promoCodes)
        {
            foreach (var promoCode in promoCodes)
            {
                promoCode.Use();
            }
        }

        public void Handle(PurchaseDeletedEvent @event)
        {
            // Deletion matches on RecordId only, and a purchase that is not found leaves storage
            // unchanged.
            var purchase = _storage.Purchase.FirstOrDefault(i => i.Id == @event.RecordId);
            if (purchase is not null)
            {
                _storage.Purchase.Remove(purchase);
                _storage.SaveChanges();
            }
        }
    }
}
