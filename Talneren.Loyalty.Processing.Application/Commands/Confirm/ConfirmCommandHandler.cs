/*
 * Confirms a purchase in one pass. It checks the shop, the optional cashdesk and the brand, and
 * refuses a code that is already stored. It then resolves the contact, converts the products,
 * promo codes and payments, builds the purchase, pays part of it with bonuses, charges bonuses
 * from the active promotion tree and marks the promo codes used. Each check or conversion that
 * reports through a Result stops the handler at its first failure and returns that error. The
 * entities that are attached and added along the way stay in the shared _storage, which the final
 * step either saves together with integration events or resets for test requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.IntegrationEvents.Product;
using Talneren.Common;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.Services;
using Talneren.Loyalty.Processing.Application.Services.PromoCodeServices;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Services;
using Swashbuckle.AspNetCore.Annotations;
using PurchaseEvents = Talneren.Loyalty.IntegrationEvents.Purchase;

namespace Talneren.Loyalty.Processing.Application.Commands.Confirm
{
    // result
    public class ConfirmResultDto
    {
        // поощрения
        [SwaggerSchema("Начисления бонусных баллов")]
        public ChargeDto[] ChargedBonuses { get; set; }
    }

    // command handler
    public class ConfirmCommandHandler : ICommandHandler<ConfirmCommand, Result<ConfirmResultDto>>
    {
        /// <summary>
        /// _storage is the unit of work shared by all steps. The shop and cashdesk are attached to
        /// it, the purchase and bonus charges are added to it, and SaveChanges or Reset at the end
        /// decides their fate.
        /// </summary>
        private readonly IStorage _storage;
        private readonly IBonusChargeService _bonusChargeService;
        private readonly IPromotionStorage _promotionStorage;
        private readonly IBrandStorage _brandStorage;
        private readonly IShopStorage _shopStorage;
        private readonly ICashdeskStorage _cashdeskStorage;
        private readonly IPurchaseProductsConverter _productsConverter;
        private readonly IContactService _contactService;
        private readonly ICreatePaymentsService _createPaymentsService;
        private readonly IPromoCodeService _promoCodeService;
        private readonly ICreateExpenseByBonusPaymentService _createExpenseByBonusPaymentService;

        public ConfirmCommandHandler(
            IStorage storage,
            IBonusChargeService bonusChargeService,
            IPromotionStorage promotionStorage,
            IBrandStorage brandStorage,
            IShopStorage shopStorage,
            ICashdeskStorage cashdeskStorage,
            IPurchaseProductsConverter productsConverter,
            IContactService contactService,
            ICreatePaymentsService createPaymentsService,
            IPromoCodeService promoCodeService,
            ICreateExpenseByBonusPaymentService createExpenseByBonusPaymentService)
        {
            _storage = storage;
            _bonusChargeService = bonusChargeService;
            _promotionStorage = promotionStorage;
            _brandStorage = brandStorage;
            _shopStorage = shopStorage;
            _cashdeskStorage = cashdeskStorage;
            _productsConverter = productsConverter;
            _contactService = contactService;
            _createPaymentsService = createPaymentsService;
            _promoCodeService = promoCodeService;
            _createExpenseByBonusPaymentService = createExpenseByBonusPaymentService;
        }

        /// <summary>
        /// The order of steps matters. CreatePurchase must run before PayByBonus, GetBenefits and
        /// ChargeBonuses, because each of them reads the built purchase. Nothing is persisted
        /// before SaveChanges, so an early return leaves the database untouched.
        /// </summary>
        public Result<ConfirmResultDto> Handle(ConfirmCommand command)
        {
            var shop = GetShop(command.ShopCode);
            if (shop == null)
            {
                return Result.Fail<ConfirmResultDto>("shop_not_found");
            }

            // The cashdesk is optional. A null or empty code leaves it null, while a code that is
            // given but not found fails with cashdesk_not_found.
            Cashdesk cashdesk = null;
            if (!string.IsNullOrEmpty(command.CashdeskCode))
            {
                cashdesk = GetCashdesk(command.CashdeskCode);
                if (cashdesk == null)
                {
                    return Result.Fail<ConfirmResultDto>("cashdesk_not_found");
                }
            }

            var brandResult = GetBrand(command.Client.BrandCode);
            if (!brandResult.Success)
            {
                return Result.Fail<ConfirmResultDto>(brandResult.Error);
            }

            // Duplicates are detected by external id. Confirming a second time with the same Code
            // fails with purchase_already_confirmed before any contact or product work is done.
            var existedPurchase = _storage.Purchase.Any(p => p.ExternalId == command.Code);
            if (existedPurchase)
            {
                return Result.Fail<ConfirmResultDto>("purchase_already_confirmed");
            }

            var contactResult = _contactService.GetOrCreateContact(command.Client, brandResult.Data, shop);
            if (!contactResult.Success)
            {
                return Result.Fail<ConfirmResultDto>(contactResult.Error);
            }

            // The result carries two lists. PurchaseProducts are the lines of this purchase, and
            // NewProducts are products that later get a ProductCreated event in SaveChanges.
            var productsResult = _productsConverter.CreatePurchaseProducts(command.Products, false);
            if (!productsResult.Success)
            {
                return Result.Fail<ConfirmResultDto>(productsResult.Error);
            }

            // The command date is converted to UTC here, just as in CreatePurchase, so the promo
            // code step and the stored purchase use the same instant.
            var promoCodesResult = _promoCodeService.CreatePromoCodes(command.PromoCodes, contactResult.Data, command.Date.ToUniversalTime(), false);
            if (!promoCodesResult.Success)
            {
                return Result.Fail<ConfirmResultDto>(promoCodesResult.Error);
            }

            var paymentsResult = _createPaymentsService.CreatePayments(command.Payments);
            if (!paymentsResult.Success)
            {
                return Result.Fail<ConfirmResultDto>(paymentsResult.Error);
            }

            // CreatePurchase also adds the purchase to _storage, so the later steps work on a
            // tracked entity.
            var purchase = CreatePurchase(command, contactResult.Data, shop, cashdesk, productsResult.Data.PurchaseProducts, promoCodesResult.Data, paymentsResult.Data);

            // On success the Data holds the BonusExpense list, which is passed on to the
            // PurchaseCreated event.
            var paidByBonusesResult = _createExpenseByBonusPaymentService.PayByBonus(purchase, false);
            if (!paidByBonusesResult.Success)
            {
                return Result.Fail<ConfirmResultDto>(paidByBonusesResult.Error);
            }

            // The benefits are looked up for this specific purchase, and the bonus charges are
            // then computed against that promotion tree.
            var benefits = GetBenefits(purchase);
            var bonusCharges = ChargeBonuses(purchase, benefits);

            // Use is called only once every fallible step has succeeded, so a failed confirmation
            // never marks its promo codes as used.
            UsePromoCodes(promoCodesResult.Data);

            SaveChanges(purchase, bonusCharges, paidByBonusesResult.Data, productsResult.Data.NewProducts, command.IsTesting);

            // Each bonus charge becomes one ChargeDto, and no charges give an empty array. The DTO
            // is turned into a successful Result by implicit conversion.
            return new ConfirmResultDto
            {
                ChargedBonuses = bonusCharges
                    .Select(c => new ChargeDto
                    {
                        Promotion = new PromoDto()
                        {
                            Name = c.Promotion.Name,
                            Description = c.Promotion.Description,
                        },
                        Amount = c.Amount,
                        Type = c.Type.Code
                    }).ToArray()
            };
        }

        private Result<Brand> GetBrand(string brandCode)
        {
            var brand = _brandStorage.GetByCode(brandCode);
            if (brand == null)
            {
                return Result.Fail<Brand>("brand_not_found");
            }

            // The Brand is wrapped into a successful Result<Brand> by implicit conversion.
            return brand;
        }

        /// <summary>
        /// Marks each promo code of the purchase as used. An empty list does nothing.
        /// </summary>
        private static void UsePromoCodes(IList<PromoCodeInPurchase> promoCodes)
        {
            foreach (var promoCodeInPurchase in promoCodes)
            {
                promoCodeInPurchase.PromoCode.Use();
            }
        }

        /// <summary>
        /// A found cashdesk is attached to _storage before the purchase references it. When no
        /// cashdesk is found, null is returned and nothing is attached.
        /// </summary>
        private Cashdesk GetCashdesk(string code)
        {
            var cashdesk = _cashdeskStorage.GetByCode(code);
            if (cashdesk != null)
                _storage.Cashdesk.Attach(cashdesk);

            return cashdesk;
        }

        /// <summary>
        /// In test mode the handler has already computed the charges and expenses, but Reset
        /// discards the tracked changes, and no events are written. Otherwise the product events,
        /// then the purchase event, are recorded through _storage before the single SaveChanges
        /// call.
        /// </summary>
        private void SaveChanges(Purchase purchase, IList<BonusCharge> charges, IList<BonusExpense> expenses, IList<Product> newProducts, bool isTesting)
        {
            if (isTesting)
            {
                _storage.Reset();
                return;
            }

            // save product event
            foreach (var product in newProducts)
                SaveProductEvent(product);

            SavePurchaseEvent(purchase, charges, expenses);

            _storage.SaveChanges();
        }

        /// <summary>
        /// Fetches the root promotion group for the purchase. It first detaches the pool of every
        /// promo code in the purchase and only then attaches the root group, and it returns that
        /// root.
        /// </summary>
        private PromoGroup GetBenefits(Purchase purchase)
        {
            var activeBenefits = _promotionStorage.GetRootPromoGroup(purchase, true);

            foreach (var promoCodeInPurchase in purchase.PromoCodes)
            {
                _storage.Detach(promoCodeInPurchase.PromoCode.Pool);
            }

            _promotionStorage.AttachRootPromoGroup(activeBenefits.Root);
            return activeBenefits.Root;
        }

        /// <summary>
        /// AddRange is skipped for an empty list. The same list, empty or not, is returned for the
        /// event and the result DTO.
        /// </summary>
        private IList<BonusCharge> ChargeBonuses(Purchase purchase, PromoGroup benefits)
        {
            var charges = _bonusChargeService.GetChargesForPurchase(purchase, benefits);

            if (charges.Count > 0)
                _storage.BonusCharge.AddRange(charges);

            return charges;
        }

        /// <summary>
        /// A found shop is attached to _storage before the purchase references it. Null is returned
        /// unattached, and Handle turns that into shop_not_found.
        /// </summary>
        private Shop GetShop(string code)
        {
            var shop = _shopStorage.GetByCode(code);
            if (shop != null)
                _storage.Shop.Attach(shop);

            return shop;
        }

        /// <summary>
        /// The amount is passed as null, and the purchase is shipped immediately at its own UTC
        /// date. purchase.Amount is later read into the PurchaseCreated event.
        /// </summary>
        private Purchase CreatePurchase(ConfirmCommand command, Contact contact, Shop shop, Cashdesk cashdesk, IList<PurchaseProduct> products, IList<PromoCodeInPurchase> promoCodes, List<Payment> payments)
        {
            var purchase = new Purchase(
                externalId: command.Code,
                number: command.Number,
                date: command.Date.ToUniversalTime(),
                contact: contact,
                shop: shop,
                cashdesk: cashdesk,
                amount: null,
                payments: payments,
                products: products,
                promoCodes: promoCodes,
                customFields: command.CustomFields,
                paymentForm: command.PaymentForm,
                deliveryMethod: command.DeliveryMethod
            );

            purchase.Shipment(purchase.Date);

            _storage.Purchase.Add(purchase);
            return purchase;
        }

        /// <summary>
        /// Maps the purchase to a PurchaseCreated event with status Completed. A missing cashdesk
        /// becomes Guid.Empty, and a payment without a bonus type gets the default BonusTypeId.
        /// Payment and discount types are cast between enums by their numeric values.
        /// </summary>
        private void SavePurchaseEvent(Purchase purchase, IList<BonusCharge> charges, IList<BonusExpense> expenses)
        {
            var purchaseEvent = new PurchaseEvents.PurchaseCreatedEvent
            {
                PurchaseId = purchase.Id,
                ExternalId = purchase.ExternalId,
                Number = purchase.Number,
                Date = purchase.Date,
                ContactId = purchase.Contact.Id,
                PaymentForm = GetPaymentTypeForEvent(purchase.PaymentForm),
                DeliveryMethod = GetDeliveryMethodForEvent(purchase.DeliveryMethod),
                ShopId = purchase.Shop.Id,
                CashdeskId = purchase.Cashdesk?.Id ?? Guid.Empty,
                Amount = purchase.Amount,
                Products = purchase.Products.Select(p => new PurchaseEvents.PurchaseProductDto
                {
                    Amount = p.Amount,
                    ProductId = p.Product.Id,
                    Code = p.Product.Code,
                    Price = p.Price,
                    Quantity = p.Quantity,
                    Discounts = GetProductDiscountDto(p.Discounts),
                    CustomFields = p.CustomFields,
                })
                .ToArray(),
                Payments = purchase.Payments.Select(p => new PurchaseEvents.PaymentDto()
                {
                    Amount = p.Amount,
                    Type = (PurchaseEvents.PaymentType)p.Type,
                    BonusTypeId = p.BonusType?.Id ?? default
                })
                .ToArray(),
                Charges = charges.Select(c => new PurchaseEvents.BonusChargeDto
                {
                    Id = c.Id,
                    PromotionId = c.Promotion.Id,
                    Amount = c.Amount,
                    StartDate = c.StartDate,
                    FinishDate = c.FinishDate,
                    BonusTypeId = c.TypeId
                }).ToArray(),
                Expenses = expenses.Select(e => new PurchaseEvents.BonusExpenseDto()
                {
                    Id = e.Id,
                    Amount = e.Amount,
                    BonusTypeId = e.TypeId,
                    Date = e.Date
                }).ToArray(),
                PromoCodes = purchase.PromoCodes.Select(p => p.PromoCodeId).ToArray(),
                Status = PurchaseEvents.PurchaseStatus.Completed,

                CustomFields = purchase.CustomFields,
            };

            _storage.SaveEvent("PurchaseCreated", purchaseEvent);
        }

        /// <summary>
        /// Null discounts map to null rather than to an empty array, so the event keeps the
        /// difference between the two.
        /// </summary>
        private static PurchaseEvents.ProductDiscountDto[] GetProductDiscountDto(IList<ProductDiscount> discounts)
        {
            if (discounts == null)
                return null;

            return discounts.Select(d => new PurchaseEvents.ProductDiscountDto
            {
                Discount = d.Discount,
                PromotionId = d.PromotionId,
                PromoCodeId = d.PromoCodeId,
                Type = (PurchaseEvents.DiscountType)d.Type
            }).ToArray();
        }

        /// <summary>
        /// New products only have a code at this point, so the event name is built from it. For
        /// example, code A1 gives the name "unknown product A1".
        /// </summary>
        private void SaveProductEvent(Product product)
        {
            var productEvent = new ProductCreatedEvent
            {
                ProductId = product.Id,
                Name = "unknown product " + product.Code,
                Code = product.Code,
            };

            _storage.SaveEvent("ProductCreated", productEvent);
        }

        /// <summary>
        /// A null payment form becomes the enum value 0, which is then cast to the event enum by
        /// number.
        /// </summary>
        private static PurchaseEvents.PaymentForm GetPaymentTypeForEvent(Domain.PaymentForm? paymentForm)
        {
            return (PurchaseEvents.PaymentForm)paymentForm.GetValueOrDefault();
        }

        /// <summary>
        /// A null delivery method becomes the enum value 0, which is then cast to the event enum by
        /// number.
        /// </summary>
        private static PurchaseEvents.DeliveryMethod GetDeliveryMethodForEvent(Domain.DeliveryMethod? deliveryMethod)
        {
            return (PurchaseEvents.DeliveryMethod)deliveryMethod.GetValueOrDefault();
        }
    }
}
