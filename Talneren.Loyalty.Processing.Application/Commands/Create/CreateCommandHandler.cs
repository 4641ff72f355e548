/*
 * Records a new purchase in two stages. First, Handle checks the shop, the optional cashdesk, that
 * the purchase code is unused, and the brand; then injected services resolve the contact,
 * products, promo codes and payments. Any failing step returns its error code straight away. Once
 * all checks pass, it builds the Purchase, applies bonus payments, marks promo codes used, and
 * queues ProductCreated events for products the converter reports as new plus one PurchaseCreated
 * event. Handle calls _storage.SaveChanges once, at the very end. Shop and cashdesk come from
 * their own storages and are attached to _storage before the purchase refers to them.
 */
using Talneren.Loyalty.IntegrationEvents.Product;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Common;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.Services;
using Talneren.Loyalty.Processing.Application.Services.PromoCodeServices;
using Talneren.Loyalty.Processing.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using EventPaymentForm = Talneren.Loyalty.IntegrationEvents.Purchase.PaymentForm;
using EventDeliveryMethod = Talneren.Loyalty.IntegrationEvents.Purchase.DeliveryMethod;

namespace Talneren.Loyalty.Processing.Application.Commands.Create
{
    public class CreateCommandHandler : ICommandHandler<CreateCommand, Result>
    {
        private readonly IStorage _storage;
        private readonly IShopStorage _shopStorage;
        private readonly ICashdeskStorage _cashdeskStorage;
        private readonly IBrandStorage _brandStorage;
        private readonly IPurchaseProductsConverter _productsConverter;
        private readonly IContactService _contactService;
        private readonly IPromoCodeService _promoCodeService;
        private readonly ICreatePaymentsService _createPaymentsService;
        private readonly ICreateExpenseByBonusPaymentService _createExpenseByBonusPaymentService;

        public CreateCommandHandler(
            IStorage storage,
            IShopStorage shopStorage,
            ICashdeskStorage cashdeskStorage,
            IBrandStorage brandStorage,
            IPurchaseProductsConverter productsConverter,
            IContactService contactService,
            IPromoCodeService promoCodeService,
            ICreatePaymentsService createPaymentsService,
            ICreateExpenseByBonusPaymentService createExpenseByBonusPaymentService)
        {
            _storage = storage;
            _shopStorage = shopStorage;
            _cashdeskStorage = cashdeskStorage;
            _brandStorage = brandStorage;
            _productsConverter = productsConverter;
            _contactService = contactService;
            _promoCodeService = promoCodeService;
            _createPaymentsService = createPaymentsService;
            _createExpenseByBonusPaymentService = createExpenseByBonusPaymentService;
        }

        /// <summary>
        /// The order of checks decides which error is reported; for example, a request with both an
        /// unknown shop and a reused code gets shop_not_found.
        /// </summary>
        public Result Handle(CreateCommand command)
        {
            Shop shop = GetShop(command);
            if (shop == null)
            {
                return Result.Fail("shop_not_found");
            }

            // Stays null when no cashdesk code is sent; the PurchaseCreated event then carries
            // Guid.Empty as CashdeskId.
            Cashdesk cashdesk = null;
            if (!string.IsNullOrEmpty(command.CashdeskCode))
            {
                cashdesk = GetCashdesk(command.CashdeskCode);
                if (cashdesk == null)
                {
                    return Result.Fail("cashdesk_not_found");
                }
            }

            // Runs before the brand, contact and product work, so a repeated code fails without
            // touching those services.
            if (_storage.Purchase.Any(p => p.ExternalId == command.Code))
            {
                return Result.Fail("purchase_already_exists");
            }

            Result<Brand> brandResult = GetBrand(command.Client.BrandCode);
            if (!brandResult.Success)
            {
                return Result.Fail(brandResult.Error);
            }

            Result<Contact> contactResult = _contactService.GetOrCreateContact(command.Client, brandResult.Data, shop);
            if (!contactResult.Success)
            {
                return Result.Fail(contactResult.Error);
            }

            // The converter result has two parts: PurchaseProducts becomes the purchase lines, and
            // NewProducts feeds the ProductCreated events below.
            Result<PurchaseProductsConverterResult> productsResult = _productsConverter.CreatePurchaseProducts(command.Products, false);
            if (!productsResult.Success)
            {
                return Result.Fail(productsResult.Error);
            }

            // The date is converted to UTC here as in CreatePurchase, so promo codes are checked
            // against the same instant the purchase stores.
            Result<IList<PromoCodeInPurchase>> promoCodesResult = _promoCodeService.CreatePromoCodes(command.PromoCodes, contactResult.Data, command.Date.ToUniversalTime(), false);
            if (!promoCodesResult.Success)
            {
                return Result.Fail(promoCodesResult.Error);
            }

            Result<List<Payment>> paymentsResult = _createPaymentsService.CreatePayments(command.Payments);
            if (!paymentsResult.Success)
            {
                return Result.Fail(paymentsResult.Error);
            }

            // CreatePurchase also adds the purchase to _storage; if a later step fails,
            // SaveChanges is never reached.
            Purchase purchase = CreatePurchase(command, contactResult.Data, shop, cashdesk, productsResult.Data.PurchaseProducts, promoCodesResult.Data, paymentsResult.Data);

            // Needs the built purchase, so it must follow CreatePurchase; its expenses are passed
            // on into the PurchaseCreated event.
            Result<List<BonusExpense>> expensesResult = _createExpenseByBonusPaymentService.PayByBonus(purchase, false);
            if (!expensesResult.Success)
            {
                return Result.Fail(expensesResult.Error);
            }

            // Promo codes are marked used only after the bonus payment has succeeded, so a bonus
            // failure leaves them unmarked in this method.
            UsePromoCodes(promoCodesResult.Data);

            foreach (Product product in productsResult.Data.NewProducts)
            {
                SaveProductEvent(product);
            }

            SavePurchaseEvent(purchase, expensesResult.Data);

            // This is the only SaveChanges call in the handler, and every earlier failure returns
            // before reaching it.
            _storage.SaveChanges();
            return Result.Ok();
        }

        private Result<Brand> GetBrand(string brandCode)
        {
            Brand brand = _brandStorage.GetByCode(brandCode);
            if (brand == null)
            {
                return Result.Fail<Brand>("brand_not_found");
            }
            return brand;
        }

        /// <summary>
        /// Calls Use on each attached promo code; an empty list does nothing.
        /// </summary>
        private static void UsePromoCodes(IList<PromoCodeInPurchase> promoCodes)
        {
            foreach (PromoCodeInPurchase promoCodeInPurchase in promoCodes)
            {
                promoCodeInPurchase.PromoCode.Use();
            }
        }

        /// <summary>
        /// Attaching the cashdesk to _storage lets the purchase refer to an object from another
        /// storage; a null result is not attached.
        /// </summary>
        private Cashdesk GetCashdesk(string code)
        {
            Cashdesk cashdesk = _cashdeskStorage.GetByCode(code);
            if (cashdesk != null)
            {
                _storage.Cashdesk.Attach(cashdesk);
            }
            return cashdesk;
        }

        /// <summary>
        /// Turns the domain purchase into the integration event. The enum casts work on numeric
        /// value, so the domain and event enums must keep matching numbers. Charges is always empty
        /// here, and a payment with no BonusType gets a default BonusTypeId.
        /// </summary>
        private void SavePurchaseEvent(Purchase purchase, List<BonusExpense> expenses)
        {
            PurchaseCreatedEvent e = new PurchaseCreatedEvent()
            {
                PurchaseId = purchase.Id,
                ExternalId = purchase.ExternalId,
                Number = purchase.Number,
                Date = purchase.Date,
                ContactId = purchase.Contact.Id,
                ShopId = purchase.Shop.Id,
                CashdeskId = purchase.Cashdesk?.Id ?? Guid.Empty,
                Amount = purchase.Amount,
                PaymentForm = GetPaymentTypeForEvent(purchase.PaymentForm),
                DeliveryMethod = GetDeliveryMethodForEvent(purchase.DeliveryMethod),
                Products = purchase.Products.Select(p => new PurchaseProductDto
                {
                    Amount = p.Amount,
                    ProductId = p.Product.Id,
                    Code = p.Product.Code,
                    Price = p.Price,
                    Quantity = p.Quantity,
                    Discounts = GetProductDiscountDto(p.Discounts),
                    CustomFields = p.CustomFields
                }).ToArray(),
                Payments = purchase.Payments.Select(p => new PaymentDto()
                {
                    Amount = p.Amount,
                    Type = (Talneren.Loyalty.IntegrationEvents.Purchase.PaymentType)p.Type,
                    BonusTypeId = p.BonusType?.Id ?? default
                }).ToArray(),
                Charges = Array.Empty<BonusChargeDto>(),
                Expenses = expenses.Select(e => new BonusExpenseDto
                {
                    Id = e.Id,
                    Amount = e.Amount,
                    BonusTypeId = e.TypeId,
                    Date = e.Date
                }).ToArray(),
                PromoCodes = purchase.PromoCodes.Select(p => p.PromoCodeId).ToArray(),
                Status = (Talneren.Loyalty.IntegrationEvents.Purchase.PurchaseStatus)purchase.Status,
                CustomFields = purchase.CustomFields
            };

            _storage.SaveEvent("PurchaseCreated", e);
        }

        /// <summary>
        /// Null discounts give a null array in the event, not an empty one; an empty list gives an
        /// empty array.
        /// </summary>
        private static ProductDiscountDto[] GetProductDiscountDto(IList<ProductDiscount> discounts)
        {
            if (discounts == null)
            {
                return null;
            }
            return discounts.Select(d => new ProductDiscountDto
            {
                Discount = d.Discount,
                PromotionId = d.PromotionId,
                PromoCodeId = d.PromoCodeId,
                Type = (DiscountType)d.Type
            }).ToArray();
        }


        /// <summary>
        /// The converter gives only a code, so the name is a placeholder: code "A1" yields "unknown
        /// product A1".
        /// </summary>
        private void SaveProductEvent(Product product)
        {
            ProductCreatedEvent e = new ProductCreatedEvent
            {
                ProductId = product.Id,
                Name = $"unknown product {product.Code}",
                Code = product.Code
            };

            _storage.SaveEvent("ProductCreated", e);
        }

        /// <summary>
        /// The date is stored in UTC, and the nullable payment form and delivery method are passed
        /// on exactly as received.
        /// </summary>
        private Purchase CreatePurchase(CreateCommand command, Contact contact, Shop shop, Cashdesk cashdesk, IList<PurchaseProduct> products, IList<PromoCodeInPurchase> promoCodes, List<Payment> payments)
        {
            Purchase purchase = new Purchase(command.Code, command.Number, command.Date.ToUniversalTime(), contact, shop, cashdesk, null, payments, products, promoCodes, command.CustomFields, command.PaymentForm, command.DeliveryMethod);

            _storage.Purchase.Add(purchase);
            return purchase;
        }

        /// <summary>
        /// Same lookup-and-attach step as GetCashdesk, applied to the shop found by
        /// command.ShopCode.
        /// </summary>
        private Shop GetShop(CreateCommand command)
        {
            Shop shop = _shopStorage.GetByCode(command.ShopCode);
            if (shop != null)
            {
                _storage.Shop.Attach(shop);
            }
            return shop;
        }

        /// <summary>
        /// A null form becomes enum value 0 before the cast; since the command defaults to
        /// FullPayment, null arrives only when the caller sends it explicitly.
        /// </summary>
        private static EventPaymentForm GetPaymentTypeForEvent(Domain.PaymentForm? paymentForm)
        {
            return (EventPaymentForm)paymentForm.GetValueOrDefault();
        }

        /// <summary>
        /// Same rule as GetPaymentTypeForEvent: a null delivery method maps to numeric value 0 of
        /// the event enum.
        /// </summary>
        private static EventDeliveryMethod GetDeliveryMethodForEvent(Domain.DeliveryMethod? deliveryMethod)
        {
            return (EventDeliveryMethod)deliveryMethod.GetValueOrDefault();
        }
    }
}
