/*
 * Keeps local purchase records in step with purchase events. Creation builds a Purchase from the
 * event together with its payments, products, promo codes, bonus charges and bonus expenses. An
 * update overwrites the scalar fields and replaces the collections that the event carries,
 * completion records shipment and adds charges, and deletion removes the row. The private Create
 * helpers turn DTO arrays into model objects, and each treats a null array as empty. AddCharges
 * and AddExpenses queue new rows on the shared IStorage, and every handler that changes data ends
 * with one SaveChanges that commits all of its additions and removals together.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Application.ModelExtentions;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.Purchase
{
    public class PurchaseEventHandler:IIntegrationEventHandler<PurchaseDeletedEvent>,
                                      IIntegrationEventHandler<PurchaseCreatedEvent>,
                                      IIntegrationEventHandler<PurchaseUpdatedEvent>,
                                      IIntegrationEventHandler<PurchaseCompletedEvent>
    {
        /// <summary>
        /// The single storage that every handler queries and stages changes in; nothing is written
        /// until SaveChanges is called.
        /// </summary>
        private readonly IStorage _storage;

        public PurchaseEventHandler(IStorage storage) { 
            _storage = storage;
        }

        public void Handle(PurchaseCreatedEvent @event)
        {
            // RecordId is used when it is set and PurchaseId otherwise, so RecordId = Guid.Empty
            // with PurchaseId = X gives X.
            var purchaseId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PurchaseId;
            // A purchase already stored under this id makes the event a no-op, so a repeated
            // create adds nothing.
            if (_storage.Purchase.Any(p => p.Id == purchaseId))
                return;
            // A missing contact or a missing shop drops the event entirely.
            var contact = _storage.Contact.Find(@event.ContactId);
            if (contact is null)
                return;
            var shop = _storage.Shop.Find(@event.ShopId);
            if (shop is null)
                return;
            // A missing cashdesk does not stop the event; the null from Find is passed on. The
            // payment form and delivery method are cast straight from the event's numeric values.
            var purchase = new DB.Model.Purchase(purchaseId, @event.ExternalId, @event.Number, @event.Date, contact, shop,
                _storage.Cashdesk.Find(@event.CashdeskId), @event.Amount, CreatePayments(@event.Payments), CreateProducts(@event.Products),
                CreatePromoCodes(@event.PromoCodes), @event.CustomFields, (DB.Enums.PaymentForm)@event.PaymentForm, (DB.Enums.DeliveryMethod)@event.DeliveryMethod);
            // Charges and expenses are built against this purchase object, so all of the new rows
            // go out in the one SaveChanges below.
            _storage.Purchase.Add(purchase);
            AddCharges(@event.Charges, purchase);
            AddExpenses(@event.Expenses, purchase);
            _storage.SaveChanges();
        }

        public void Handle(PurchaseUpdatedEvent @event)
        {
            var purchaseId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PurchaseId;
            // Contact is loaded eagerly because AddExpenses copies purchase.Contact into each new
            // expense.
            var purchase = _storage.Purchase.Include(p => p.Contact).FirstOrDefault(p => p.Id == purchaseId);
            if (purchase is null)
                return;
            // Number, amount, custom fields, payment form and delivery method are always
            // overwritten. Products, payments and promo codes are replaced only when the event's
            // array is non-null, so a null array keeps the current values and an empty one passes
            // an empty list.
            purchase.UpdateNumber(@event.Number);
            if (@event.Products != null)
                purchase.UpdateProducts(CreateProducts(@event.Products));
            if (@event.Payments != null)
                purchase.UpdatePayments(CreatePayments(@event.Payments));
            if (@event.PromoCodes != null)
                purchase.UpdatePromoCodes(CreatePromoCodes(@event.PromoCodes));
            purchase.UpdateAmount(@event.Amount);
            purchase.UpdateCustomFields(@event.CustomFields);
            purchase.UpdatePaymentForm((DB.Enums.PaymentForm)@event.PaymentForm);
            purchase.UpdateDeliveryMethod((DB.Enums.DeliveryMethod)@event.DeliveryMethod);
            if (@event.Expenses != null)
            {
                // The purchase's current expenses are marked for deletion before the event's
                // expenses are added, so the event's list takes their place.
                _storage.BonusExpense.RemoveRange(_storage.BonusExpense.Where(e => e.Purchase == purchase));
                AddExpenses(@event.Expenses, purchase);
            }
            _storage.SaveChanges();
        }

        public void Handle(PurchaseCompletedEvent @event)
        {
            var purchaseId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PurchaseId;
            // Contact is loaded because AddCharges creates each charge for purchase.Contact.
            var purchase = _storage.Purchase.Include(p => p.Contact).FirstOrDefault(p => p.Id == purchaseId);
            if (purchase is null)
                return;
            // Shipment receives the event date. The charges from the completion event are then
            // added, skipping unknown bonus types and ids that are already stored.
            purchase.Shipment(@event.Date);
            AddCharges(@event.Charges, purchase);
            _storage.SaveChanges();
        }

        /// <summary>
        /// Items whose ProductId is not found are dropped, and line numbers count from 1 over the
        /// kept items only: with three items where the second is unknown, the kept items get 1 and
        /// 2.
        /// </summary>
        private IList<PurchaseProduct> CreateProducts(PurchaseProductDto[] products)
        {
            var items = new List<PurchaseProduct>();
            foreach (var item in products ?? Array.Empty<PurchaseProductDto>())
            {
                var product = _storage.Product.Find(item.ProductId);
                if (product != null)
                    items.Add(new PurchaseProduct(items.Count + 1, product, item.Price, item.Quantity, item.Amount));
            }
            return items;
        }

        /// <summary>
        /// A bonus type is looked up only for payments of type Bonus; every other payment type gets
        /// null.
        /// </summary>
        private IList<Payment> CreatePayments(PaymentDto[] payments) =>
            (payments ?? Array.Empty<PaymentDto>()).Select(p => new Payment(p.Id, (DB.Enums.PaymentType)p.Type, p.Amount,
                (DB.Enums.PaymentType)p.Type == DB.Enums.PaymentType.Bonus ? _storage.BonusType.Find(p.BonusTypeId) : null)).ToList();

        /// <summary>
        /// A null or empty id list returns an empty list without querying. Otherwise ids that are
        /// not found are dropped, and AsEnumerable moves the construction of PromoCodeInPurchase
        /// into memory.
        /// </summary>
        private IList<PromoCodeInPurchase> CreatePromoCodes(Guid[] promoCodeIds) =>
            promoCodeIds is null || promoCodeIds.Length == 0
                ? new List<PromoCodeInPurchase>()
                : _storage.PromoCode.Where(c => promoCodeIds.Contains(c.Id)).AsEnumerable().Select(c => new PromoCodeInPurchase(c)).ToList();

        /// <summary>
        /// Queues one BonusCharge per DTO for the purchase's contact. A charge is skipped when its
        /// bonus type is unknown or when a charge with its id is already stored. The promotion is
        /// looked up only when PromotionId has a value.
        /// </summary>
        private void AddCharges(BonusChargeDto[] charges, DB.Model.Purchase purchase)
        {
            foreach (var item in charges ?? Array.Empty<BonusChargeDto>())
            {
                var type = _storage.BonusType.Find(item.BonusTypeId);
                if (type is null || _storage.BonusCharge.Any(c => c.Id == item.Id))
                    continue;
                var promotion = item.PromotionId.HasValue ? _storage.Promotion.Find(item.PromotionId.Value) : null;
                _storage.BonusCharge.Add(new BonusCharge(item.Id, purchase.Contact, item.Amount, item.StartDate, item.FinishDate, type, purchase, promotion));
            }
        }

        /// <summary>
        /// Works like AddCharges, without a promotion: an unknown bonus type or an expense id that
        /// is already stored skips the item.
        /// </summary>
        private void AddExpenses(BonusExpenseDto[] expenses, DB.Model.Purchase purchase)
        {
            foreach (var item in expenses ?? Array.Empty<BonusExpenseDto>())
            {
                var type = _storage.BonusType.Find(item.BonusTypeId);
                if (type is null || _storage.BonusExpense.Any(e => e.Id == item.Id))
                    continue;
                _storage.BonusExpense.Add(new BonusExpense(item.Id, purchase.Contact, item.Amount, item.Date, type, purchase));
            }
        }

        public void Handle(PurchaseDeletedEvent @event)
        {
            // The lookup matches on RecordId alone; when no purchase matches, the event does
            // nothing.
            var rec = _storage.Purchase.FirstOrDefault(i => i.Id == @event.RecordId);
            if (rec != null)
            {
             
                _storage.Purchase.Remove(rec);
                _storage.SaveChanges();


            }

        }
    }
}
