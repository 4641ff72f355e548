/*
 * Applies a partial update to a purchase found by its external code, provided it is neither
 * canceled nor shipped. Handle loads the purchase with its contact and runs incoming data through
 * the injected services. It then changes the purchase in place: promo codes, payment form,
 * delivery method, payments with bonus expenses, products, number and custom fields. A section of
 * the command left null keeps its current value. Integration events for the purchase and any newly
 * created products go through the storage, and one SaveChanges call at the end persists the work.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.IntegrationEvents.Product;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Common;
using Talneren.Common.CQRS;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Application.Services;
using Talneren.Loyalty.Processing.Application.Services.PromoCodeServices;
using Talneren.Loyalty.Processing.Domain;
using PaymentForm = Talneren.Loyalty.Processing.Domain.PaymentForm;
using DeliveryMethod = Talneren.Loyalty.Processing.Domain.DeliveryMethod;
using PurchaseStatus = Talneren.Loyalty.Processing.Domain.PurchaseStatus;

namespace Talneren.Loyalty.Processing.Application.Commands.Update
{
    public class UpdateCommandHandler : ICommandHandler<UpdateCommand, Result>
    {
        readonly IStorage _storage;
        readonly IPurchaseProductsConverter _productsConverter;
        readonly IPromoCodeService _promoCodeService;
        readonly ICreatePaymentsService _createPaymentsService;
        readonly ICreateExpenseByBonusPaymentService _createExpenseByBonusPaymentService;
        
        public UpdateCommandHandler(IStorage storage, 
            IPurchaseProductsConverter productsConverter,
            IPromoCodeService promoCodeService,
            ICreatePaymentsService createPaymentsService,
            ICreateExpenseByBonusPaymentService createExpenseByBonusPaymentService)
        {
            _storage = storage;
            _productsConverter = productsConverter;
            _promoCodeService = promoCodeService;
            _createPaymentsService = createPaymentsService;
            _createExpenseByBonusPaymentService = createExpenseByBonusPaymentService;
        }
        
        /// <summary>
        /// Order matters. Products are converted before anything is mutated, so a conversion error
        /// returns with the purchase untouched. The purchase event is built only after every
        /// update, so it reflects the final state.
        /// </summary>
        public Result Handle(UpdateCommand command)
        {
            var updateProducts = command.Products != null;
            var updatePayments = command.Payments != null;
            
            // Contact is included because promo code creation below receives purchase.Contact.
            var purchase = _storage.Purchase
                .Include(p => p.Contact)
                .FirstOrDefault(p => p.ExternalId == command.Code);
            
            if (purchase == null)
            {
                return Result.Fail("purchase_not_found");
            }

            if (purchase.Status == PurchaseStatus.Canceled)
            {
                return Result.Fail("purchase_has_been_canceled");
            }

            // A non-default ShipmentDate marks a confirmed purchase, which can no longer be
            // edited.
            if (purchase.ShipmentDate != default)
            {
                return Result.Fail("purchase_already_confirmed");
            }
            
            // convertProductsResult stays null when products are not being updated, so each later
            // use of it is guarded by updateProducts.
            var convertProductsResult = updateProducts
                ? _productsConverter.CreatePurchaseProducts(command.Products, false)
                : null;
            
            if (updateProducts && !convertProductsResult.Success)
            {
                return Result.Fail(convertProductsResult.Error);
            }

            // The old promo codes have their use cancelled before the list is replaced, and the
            // new ones are then marked used. CancelUsePromoCodes must run before UpdatePromoCodes
            // because it reads the current purchase.PromoCodes.
            if (command.PromoCodes != null)
            {
                CancelUsePromoCodes(purchase.PromoCodes);
                var createPromocodesResult = _promoCodeService.CreatePromoCodes(command.PromoCodes, purchase.Contact, purchase.Date, false);
                if (!createPromocodesResult.Success)
                {
                    return Result.Fail(createPromocodesResult.Error);
                }
                purchase.UpdatePromoCodes(createPromocodesResult.Data);
                UsePromoCodes(purchase.PromoCodes);
            }

            UpdatePaymentForm(purchase, command.PaymentForm);
            
            UpdateDeliveryMethod(purchase, command.DeliveryMethod);
            
            List<BonusExpense> expenses = null;

            // PayByBonus runs after UpdatePayments so it sees the new payment list. Its bonus
            // expenses are kept for the purchase event.
            if (updatePayments)
            {
                var createPaymentsResult = _createPaymentsService.CreatePayments(command.Payments);
                if (!createPaymentsResult.Success)
                {
                    return Result.Fail(createPaymentsResult.Error);
                }
                purchase.UpdatePayments(createPaymentsResult.Data);
                
                var paymentByBonusResult = _createExpenseByBonusPaymentService.PayByBonus(purchase, true);
                expenses = paymentByBonusResult.Data;
                if (!paymentByBonusResult.Success)
                {
                    return Result.Fail(paymentByBonusResult.Error);
                }
            }
            
            // Products are applied after the payment step, so a payment or bonus failure returns
            // before the product list changes.
            if (updateProducts)
            {
                purchase.UpdateProducts(convertProductsResult.Data.PurchaseProducts);
            }

            purchase.UpdateNumber(command.Number);

            UpdateCustomFields(command.CustomFields, purchase);
            
            // NewProducts holds products created during conversion, and each one is announced with
            // a ProductCreatedEvent.
            if (updateProducts)
            {     
                foreach (var product in convertProductsResult.Data.NewProducts)
                {
                    SaveProductEvent(product);
                }
            }
            
            SavePurchaseEvent(purchase, expenses, updateProducts, updatePayments);

            // This is the only save, reached after every check has passed; each early return above
            // skips it.
            _storage.SaveChanges();

            return Result.Ok();
        }

        /// <summary>
        /// Merges rather than replaces: keys in the new dictionary win, and existing keys missing
        /// from it are copied in. Example: current {a:1, b:2} with new {b:5} becomes {a:1, b:5}.
        /// The incoming dictionary itself is modified and then stored. A null dictionary leaves the
        /// fields unchanged.
        /// </summary>
        static void UpdateCustomFields(Dictionary<string, object> newCustomFields, Purchase purchase)
        {
            if (newCustomFields != null)
            {
                if (purchase.CustomFields != null)
                {
                    foreach (var (key, value) in purchase.CustomFields)
                    {
                        if (!newCustomFields.ContainsKey(key))
                        {
                            newCustomFields[key] = value;
                        }
                    }
                }
                purchase.UpdateCustomFields(newCustomFields);
            } 
        }
        
        /// <summary>
        /// A null form means the command sent no value, so the current form is kept.
        /// </summary>
        static void UpdatePaymentForm(Purchase purchase, PaymentForm? paymentForm)
        {
            if (paymentForm != null)
            {
                purchase.UpdatePaymentForm(paymentForm.Value);
            } 
        }

        /// <summary>
        /// A null method means the command sent no value, so the current delivery method is kept.
        /// </summary>
        static void UpdateDeliveryMethod(Purchase purchase, DeliveryMethod? deliveryMethod)
        {
            if (deliveryMethod != null)
            {
                purchase.UpdateDeliveryMethod(deliveryMethod.Value);
            } 
        }

        /// <summary>
        /// Marks each promo code now linked to the purchase as used. It is called after
        /// UpdatePromoCodes so it acts on the new list.
        /// </summary>
        static void UsePromoCodes(IList<PromoCodeInPurchase> promoCodes)
        {
            foreach (var promoCodeInPurchase in promoCodes)
            {
                promoCodeInPurchase.PromoCode.Use();
            }
        }
        
        /// <summary>
        /// Loads the promo code entities whose ids appear in the purchase's current links and
        /// reverses their use.
        /// </summary>
        void CancelUsePromoCodes(IList<PromoCodeInPurchase> promoCodes)
        {
            foreach (var pc in _storage.PromoCode.Where(p => promoCodes
                .Select(c=>c.PromoCodeId)
                .Contains(p.Id)))
            {
                pc.CancelUse();
            }
        }

        /// <summary>
        /// Products and Payments are sent only when the command changed them and are null
        /// otherwise; Expenses is null unless payments were updated. A payment without a bonus type
        /// gets the default BonusTypeId. Status, payment form and delivery method are cast between
        /// enums, so the domain and event enums must keep matching underlying values.
        /// </summary>
        void SavePurchaseEvent(Purchase purchase, List<BonusExpense> expenses, bool haveProducts, bool havePayments)
        {
            var evt = new PurchaseUpdatedEvent
            {
                PurchaseId = purchase.Id,
                Status = (Talneren.Loyalty.IntegrationEvents.Purchase.PurchaseStatus)purchase.Status,
                Number = purchase.Number,
                PaymentForm = GetPaymentTypeForEvent(purchase.PaymentForm),
                DeliveryMethod = GetDeliveryMethodForEvent(purchase.DeliveryMethod),
                Amount = purchase.Amount,
                Products = haveProducts ? purchase.Products
                    .Select(p => new PurchaseProductDto
                    {
                        Amount = p.Amount,
                        ProductId = p.Product.Id,
                        Code = p.Product.Code,
                        Price = p.Price,
                        Quantity = p.Quantity,
                        Discounts = GetProductDiscountDto(p.Discounts),
                        CustomFields = p.CustomFields
                    })
                    .ToArray() : null,
                Payments = havePayments ? purchase.Payments
                    .Select(p => new PaymentDto
                    {
                        Amount = p.Amount,
                        Type = (Talneren.Loyalty.IntegrationEvents.Purchase.PaymentType)p.Type,
                        BonusTypeId = p.BonusType?.Id ?? default,
                    })
                    .ToArray() : null,
                Expenses = expenses != null ? expenses
                    .Select(e => new BonusExpenseDto
                    {
                        Id = e.Id,
                        Amount = e.Amount,
                        BonusTypeId = e.TypeId,
                        Date = e.Date
                    })
                    .ToArray() : null,
                CustomFields = purchase.CustomFields,
                PromoCodes = purchase.PromoCodes.Select(p => p.PromoCodeId).ToArray()
            };
            _storage.SaveEvent("PurchaseUpdated", evt);
        }
        
        /// <summary>
        /// Returns null for a null discount list rather than an empty array. Discount types are
        /// cast by their underlying value.
        /// </summary>
        static ProductDiscountDto[] GetProductDiscountDto(IList<ProductDiscount> discounts)
        {
            return discounts?.Select(d => new ProductDiscountDto
            {
                Discount = d.Discount,
                PromotionId = d.PromotionId,
                PromoCodeId = d.PromoCodeId,
                Type = (DiscountType)d.Type
            }).ToArray();
        }

        /// <summary>
        /// The event carries a placeholder name built from the code; for example, code A1 gives
        /// "unknown product A1".
        /// </summary>
        void SaveProductEvent(Product product)
        {
            var evt = new ProductCreatedEvent
            {
                ProductId = product.Id,
                Name = "unknown product " + product.Code,
                Code = product.Code
            };
            _storage.SaveEvent("ProductCreated", evt);
        }
        
        /// <summary>
        /// A null form becomes the zero value of the event enum through GetValueOrDefault.
        /// </summary>
        static Talneren.Loyalty.IntegrationEvents.Purchase.PaymentForm GetPaymentTypeForEvent(PaymentForm? paymentForm)
        {
            return (Talneren.Loyalty.IntegrationEvents.Purchase.PaymentForm)paymentForm.GetValueOrDefault();
        }
        
        /// <summary>
        /// A null delivery method likewise becomes the zero value of the event enum.
        /// </summary>
        static Talneren.Loyalty.IntegrationEvents.Purchase.DeliveryMethod GetDeliveryMethodForEvent(DeliveryMethod? deliveryMethod)
        {
            return (Talneren.Loyalty.IntegrationEvents.Purchase.DeliveryMethod)deliveryMethod.GetValueOrDefault();
        }
    }
}
