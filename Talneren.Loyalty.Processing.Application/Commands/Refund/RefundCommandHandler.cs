/*
 * Records a refund against an existing purchase and recalculates the bonuses tied to that
 * purchase. Handle checks the shop, that the refund number is unused and that the purchase exists,
 * then builds refund lines and adds the refund. It then rebuilds bonus charges and refundable
 * bonus expenses and stores a RefundCreated event. ReCalculateBonuses temporarily swaps the
 * purchase's products and amount for the state left after all refunds, so the charge service and
 * promotion lookup see the reduced purchase, then restores them. Nothing is persisted until the
 * single SaveChanges at the end of Handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Loyalty.IntegrationEvents.Refund;
using Talneren.Common;
using Talneren.Common.CQRS;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Services;

namespace Talneren.Loyalty.Processing.Application.Commands.Refund
{
    /// <summary>
    /// Command handler that turns a RefundCommand into a Refund entity, adjusted bonus charges and
    /// expenses, and an integration event.
    /// </summary>
    public class RefundCommandHandler : ICommandHandler<RefundCommand, Result>
    {
        private readonly IStorage _storage;
        private readonly IShopStorage _shopStorage;
        private readonly IBonusChargeService _bonusChargeService;
        private readonly IPromotionStorage _promotionStorage;

        public RefundCommandHandler(IStorage storage, IShopStorage shopStorage, IBonusChargeService bonusChargeService, IPromotionStorage promotionStorage)
        {
            _storage = storage;
            _shopStorage = shopStorage;
            _bonusChargeService = bonusChargeService;
            _promotionStorage = promotionStorage;
        }

        /// <summary>
        /// Each failure returns a named error before SaveChanges runs, so a rejected command leaves
        /// no stored changes.
        /// </summary>
        public Result Handle(RefundCommand command)
        {
            var shop = GetShop(command);
            if (shop == null)
                return Result.Fail("shop_not_found");
            // Refund numbers are unique across all refunds, not per purchase or per shop.
            if (_storage.Refund.Any(p => p.Number == command.Code))
                return Result.Fail("refund_already_exists");

            // Products are loaded with their Product so GetRefundProducts can read each product
            // code.
            var purchase = _storage.Purchase.Include(p => p.Shop).Include(p => p.Contact).Include(p => p.Products).ThenInclude(p => p.Product)
                .Include(p => p.PromoCodes).ThenInclude(p => p.PromoCode)
                .FirstOrDefault(p => p.ExternalId == command.OrderCode);
            if (purchase == null)
                return Result.Fail("purchase_not_found");

            // Refund all purchase if no refund products in command
            var refundProducts = GetRefundProducts(command, purchase);
            
            var newRefundProducts = CreateRefundProducts(refundProducts);
            if (!newRefundProducts.Success)
                return Result.Fail(newRefundProducts.Error);
            
            // The command date is stored in UTC.
            var refund = new Domain.Refund(command.Code, command.Date.ToUniversalTime(), shop, purchase, newRefundProducts.Data);
            _storage.Refund.Add(refund);

            var bonusesResult = ReCalculateBonuses(refund);

            SaveEvent(refund, bonusesResult);

            _storage.SaveChanges();
            return Result.Ok();
        }

        /// <summary>
        /// Only a null list means a full refund; an empty array is kept as is and yields a refund
        /// with no lines.
        /// </summary>
        private static ProductDto[] GetRefundProducts(RefundCommand command, Domain.Purchase purchase) => 
            command.RefundProducts ?? purchase.Products.Select(x=> new ProductDto
                {Price = x.Price, Quantity = x.Quantity, Index = x.Index, Code = x.Product.Code}).ToArray(); 

        private ReCalculateBonusesResult ReCalculateBonuses(Domain.Refund refund)
        {
            var purchase = refund.Purchase;
            // All existing charges for the purchase are dropped here and rebuilt from the reduced
            // purchase further down.
            var currCharges = _storage.BonusCharge.Where(b => b.Purchase == purchase);
            _storage.BonusCharge.RemoveRange(currCharges);
            
            // Copies only the list, so the original product entities can be put back on the
            // purchase at the end.
            var originalProducts = new List<PurchaseProduct>(purchase.Products);
            var originalAmount = purchase.Amount;


            // This query reads the database, so the refund just added to the context but not yet
            // saved is not in this list; it is subtracted separately below.
            var refunds= _storage.Refund.Where(r => r.Purchase.Id == purchase.Id).AsNoTracking().ToList();
            var oldRefundsProducts = new List<RefundProduct>();
            refunds.ForEach(r => oldRefundsProducts.AddRange(r.Products));
            
            // Filtering works on clones so the tracked purchase product entities are never
            // changed.
            var products = ClonePurchaseProductList(purchase.Products);
            FilterProductsWithoutRefunded(products, oldRefundsProducts);

            // Purchase amount after earlier refunds but before this one; it is the base for the
            // expense ratio.
            var amountAfterMinusOldRefunds = products.Sum(p => p.Amount);
            
            FilterProductsWithoutRefunded(products, refund.Products);
            
            // Temporary state: the purchase now reflects all refunds so benefits and charges are
            // computed on what the customer kept.
            purchase.UpdateProducts(products);
            purchase.UpdateAmount(purchase.Products.Sum(p => p.Amount));

            var benefits = GetBenefits(purchase);
            
            var bonusCharges = _bonusChargeService.GetChargesForPurchase(purchase, benefits);
            if (bonusCharges.Count > 0)
                _storage.BonusCharge.AddRange(bonusCharges);

            var newExpenses = new List<BonusExpenseDto>(1);
            var removedExpenses = new List<Guid>(1);

            // Skips expense handling when nothing was left after earlier refunds, which also
            // avoids dividing by zero.
            if (amountAfterMinusOldRefunds > 0)
            {
                var currExpenses =
                    _storage.BonusExpense.Include(e => e.Type).Where(b => b.Purchase == purchase)
                        .ToList();
                if (currExpenses.Count > 0)
                {
                    // Example: 1000 left after old refunds and 600 after this one gives coef 0.6,
                    // so an expense of 255 becomes Math.Truncate(153.0) = 153.
                    var coef = purchase.Amount / amountAfterMinusOldRefunds;
                    foreach (var expense in currExpenses)
                    {
                        // Expenses of types that do not allow refunds stay as they are and are not
                        // reported.
                        if (!expense.Type.AllowRefunds)
                            continue;

                        _storage.BonusExpense.Remove(expense);
                        removedExpenses.Add(expense.Id);

                        // Default-type bonuses are recomputed from the remaining lines' paid bonus
                        // amounts instead of the ratio.
                        var newAmount = expense.TypeId == Constants.DefaultBonusType.Id
                            ? purchase.Products.Sum(p => p.PaidBonusesAmount)
                            : Math.Truncate(coef * expense.Amount);
                        // When the new amount is zero, the old expense is still removed and
                        // reported, but no replacement is created.
                        if (newAmount > 0)
                        {
                            var bonusExpense = new Domain.BonusExpense(expense.Contact,
                                Money.FromDouble(newAmount), expense.Date, expense.Type,
                                purchase);
                            _storage.BonusExpense.Add(bonusExpense);

                            newExpenses.Add(new BonusExpenseDto
                            {
                                Id = bonusExpense.Id,
                                BonusTypeId = bonusExpense.TypeId,
                                Amount = bonusExpense.Amount,
                                Date = bonusExpense.Date
                            });
                        }
                    }
                }
            }
            


            // Restores the purchase so the stored purchase keeps its original lines and amount.
            purchase.UpdateProducts(originalProducts);
            purchase.UpdateAmount(originalAmount);

            return new ReCalculateBonusesResult(
                bonusCharges.Select(c => new BonusChargeDto
                {
                    Id = c.Id,
                    BonusTypeId = c.TypeId,
                    Amount = c.Amount,
                    StartDate = c.StartDate,
                    FinishDate = c.FinishDate,
                    PromotionId = c.Promotion.Id
                }).ToList(),
                newExpenses,
                removedExpenses
            );
        }

        /// <summary>
        /// Loads the root promotion group for the purchase in its current, reduced state and
        /// attaches it before the charge service uses it.
        /// </summary>
        private PromoGroup GetBenefits(Domain.Purchase purchase)
        {
            var benefits = _promotionStorage.GetRootPromoGroup(purchase, true);
            _promotionStorage.AttachRootPromoGroup(benefits.Root);
            
            return benefits.Root;
        }

        /// <summary>
        /// Subtracts refund quantities from matching lines, matched by product and by price within
        /// 0.001. Whole lines are removed first. A partial remainder reduces the line's quantity
        /// and scales its paid bonuses and amount. Example: lines A (qty 3) and B (qty 2, paid 20,
        /// price 100) with refund qty 4: A is removed, leaving 1, then B drops to qty 1, paid 20 −
        /// 10 = 10, amount 100. Quantity beyond all matching lines is ignored.
        /// </summary>
        private static void FilterProductsWithoutRefunded(IList<PurchaseProduct> purchaseProducts,
            IList<RefundProduct> refundProducts)
        {
            foreach (var refundProduct in refundProducts)
            {
                var refundQuantity = refundProduct.Quantity;
                var isQuantityNotZero = true;
                // The 0.001 threshold stops the loop on floating-point leftovers.
                while (isQuantityNotZero && Math.Abs(refundQuantity) > 0.001)
                {
                    var pp = purchaseProducts.FirstOrDefault(pp => pp.ProductId == refundProduct.ProductId && Math.Abs(pp.Price - refundProduct.Price)<0.001);
                    if (pp != null)
                    {
                        if (refundQuantity >= pp.Quantity)
                        {
                            refundQuantity -= pp.Quantity;
                            purchaseProducts.Remove(pp);
                        }
                        else
                        {
                            pp.PaidBonusesAmount -= Math.Round(pp.PaidBonusesAmount*refundQuantity/pp.Quantity, 2);
                            pp.Quantity -= refundQuantity;
                            pp.Amount = pp.Price * pp.Quantity;
                            isQuantityNotZero = false;
                        }
                    }
                    else
                    {
                        isQuantityNotZero = false;
                    }
                }
            }
        }

        /// <summary>
        /// Creates new PurchaseProduct instances holding the same values, sharing only the Product
        /// reference.
        /// </summary>
        private static IList<PurchaseProduct> ClonePurchaseProductList(IList<PurchaseProduct> purchaseProducts)
        {
            var clonedList = new List<PurchaseProduct>();
            foreach (var pp in purchaseProducts)
            {
                clonedList.Add(new PurchaseProduct(pp.Index, pp.Product, pp.Price, pp.Quantity, pp.Amount, pp.PaidBonusesAmount));
            }

            return clonedList;
        }

        /// <summary>
        /// Builds refund lines from the command, looking up every product code in one query. The
        /// whole result fails on the first negative quantity or unknown code. A duplicated code
        /// yields one line per entry.
        /// </summary>
        private Result<IList<RefundProduct>> CreateRefundProducts(ProductDto[] commandProducts)
        {
            var productCodes = commandProducts.Select(p => p.Code).ToArray();
            var refundProducts = new List<RefundProduct>(productCodes.Length);
            var products = _storage.Product.Where(p => productCodes.Contains(p.Code)).ToList();
            foreach (var productDto in commandProducts)
            {
                if (productDto.Quantity < 0)
                    return Result.Fail<IList<Domain.RefundProduct>>("invalid_quantity");

                var product = products.FirstOrDefault(p => p.Code == productDto.Code);
                if (product != null)
                {
                    // Line amount is price times quantity from the command, not taken from the
                    // purchase.
                    refundProducts.Add(new Domain.RefundProduct(productDto.Index, product, productDto.Price, productDto.Quantity, productDto.Price * productDto.Quantity));
                }
                else
                {
                    return Result.Fail<IList<Domain.RefundProduct>>("product_not_found");
                }
            }

            return refundProducts;
        }
        /// <summary>
        /// The shop comes from a separate shop store and is attached so the main context treats it
        /// as an existing row when the refund references it.
        /// </summary>
        private Domain.Shop GetShop(RefundCommand command)
        {
            var shop = _shopStorage.GetByCode(command.ShopCode);
            if (shop != null)
                _storage.Shop.Attach(shop);
            return shop;
        }

        /// <summary>
        /// Builds the RefundCreated payload from the refund and the recalculated bonuses; it is
        /// stored through the same storage before Handle calls SaveChanges.
        /// </summary>
        private void SaveEvent(Domain.Refund refund, ReCalculateBonusesResult newBonuses)
        {
            RefundCreatedEvent refundCreated = new RefundCreatedEvent
            {
                RefundId = refund.Id,
                PurchaseId = refund.Purchase.Id,
                Number = refund.Number,
                Date = refund.Date,
                ShopId = refund.Shop.Id,
                Products = refund.Products.Select(p => new RefundProductDto
                {
                    ProductId = p.ProductId,
                    Quantity = p.Quantity,
                    Price = p.Price,
                    Amount = p.Price * p.Quantity
                }).ToArray(),
                Charges = newBonuses.NewCharges.ToArray(),
                NewExpenses = newBonuses.NewExpenses.ToArray(),
                RemovedExpenseIds = newBonuses.RemovedExpenses.ToArray()
            };
            _storage.SaveEvent("RefundCreated", refundCreated);
        }

        /// <summary>
        /// Groups the outcome of ReCalculateBonuses for the event: the rebuilt charges, the
        /// replacement expenses and the ids of removed expenses.
        /// </summary>
        private readonly struct ReCalculateBonusesResult
        {
            public List<BonusChargeDto> NewCharges { get; }
            public List<BonusExpenseDto> NewExpenses { get; }
            public List<Guid> RemovedExpenses { get; }

            public ReCalculateBonusesResult(List<BonusChargeDto> newCharges, List<BonusExpenseDto> newExpenses,
                List<Guid> removedExpenses)
            {
                NewCharges = newCharges;
                NewExpenses = newExpenses;
                RemovedExpenses = removedExpenses;
            }
        }
    }
}
