/*
 * Classifies a purchase discount by its ProductQuantity and decides whether a purchase qualifies
 * for it. A quantity of -1 marks a receipt discount and 0 a discount over all products; any other
 * value is read as a quantity threshold. CanApplyForPurchase checks the receipt case first. It
 * then switches on target type and counts either all purchase products or only those its segment
 * contains, asking the product-in-segment storage about each product.
 */
using System.Linq;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Benefits;
using Talneren.Loyalty.Core.DB.Model;
using DiscountBenefit = Talneren.Loyalty.Core.DB.Benefits.DiscountBenefit;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class DiscountExtentions
    {
        /// <summary>
        /// Скидка на все товары или на чек
        /// </summary>
        private const int AllProducts = 0;

        /// <summary>
        /// Скидка на чек
        /// </summary>
        private const int Receipt = -1;

        /// <summary>
        /// Применяется ли скидка к нескольким омедленным товарам (а не к одному еденичному товару или к целому чеку)
        /// </summary>
        public static bool OnAllProducts(this DiscountBenefit.Discount discount)
        {
            return discount.ProductQuantity == AllProducts;
        }
        
        /// <summary>
        /// Оплачивается ли данная скидка бонусами на чек (а не на конкретные товары)
        /// </summary>
        public static bool OnReceipt(this DiscountBenefit.Discount discount)
        {
            return discount.ProductQuantity == Receipt;
        }
        
        /// <summary>
        /// Можно ли применить данное вознаграждение из покупки
        /// </summary>
        public static bool CanApplyForPurchase(
            this DiscountBenefit.Discount discount,
            Purchase purchase,
            IProductInSegmentStorage productInSegmentStorage)
        {
            // Receipt discounts apply to any purchase, whatever the target type, so this check
            // must come before the switch.
            if (discount.OnReceipt())
            {
                return true;
            }
            
            switch (discount.TargetType)
            {
                case TargetType.ForPurchase:
                    if (discount.OnAllProducts())
                    {
                        return true;
                    }

                    // Example: products with quantities 2 and 1.5 sum to 3.5, which meets a
                    // ProductQuantity of 3.
                    var totalProductQuantity = purchase.Products.Sum(p => p.Quantity);

                    return totalProductQuantity >= discount.ProductQuantity;
                case TargetType.ForSegment:
                    // With no threshold, one product from the segment is enough; a purchase with
                    // no products gives false.
                    if (discount.OnAllProducts())
                    {
                        foreach (var product in purchase.Products)
                        {
                            if (discount.Segment.ContainsProduct(product.Product, productInSegmentStorage))
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                    else
                    {
                        var segmentProductQuantity = 0d;
                        foreach (var purchaseProduct in purchase.Products)
                        {
                            if (!discount.Segment.ContainsProduct(purchaseProduct.Product, productInSegmentStorage))
                            {
                                continue;
                            }
                            segmentProductQuantity += purchaseProduct.Quantity;
                            // Returns as soon as the running total reaches the threshold, so the
                            // remaining products are not looked up in storage.
                            if (segmentProductQuantity >= discount.ProductQuantity)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                // Any other target type never qualifies.
                default:
                    return false;
            }
        }
    }
}
