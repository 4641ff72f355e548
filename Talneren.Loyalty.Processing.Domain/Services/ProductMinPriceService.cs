/*
 * Keeps discounts from taking a product line below its minimum price, and reports how much room
 * remains for a bonus discount. AdjustDiscounts scales each line's discounts down in proportion
 * when they exceed that room.
 */
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class ProductMinPriceService: IProductMinPriceService
    {
        public void AdjustDiscounts(IList<PurchaseProduct> products)
        {
            foreach (var product in products)
            {
                LimitMinPrice(product);
            }
        }

        private void LimitMinPrice(PurchaseProduct product)
        {
           
            if (!product.MinPrice.HasValue || product.Discounts.Count == 0)
                return;


            // Room is Amount minus Quantity times MinPrice, floored at 0. Example: Amount 1000,
            // Quantity 2, MinPrice 450 give 100; discounts 150 and 50 total 200, so the factor is
            // 0.5 and they become 75 and 25.
            double applicableDiscount = product.TotalDiscount;
            
            double availableDiscount = product.Amount - product.Quantity * product.MinPrice.Value;
            if (availableDiscount < 0)
            {
                availableDiscount = 0;
            }

            if (applicableDiscount <= availableDiscount)
            {
                return;
            }

            // applicableDiscount exceeds availableDiscount, which is at least 0, so the divisor is
            // positive here.
            var possibleDiscountFactor = availableDiscount / applicableDiscount;

            foreach (var discount in product.Discounts)
            {
                discount.Discount = Money.FromDouble(discount.Discount * possibleDiscountFactor);
            }

            // Any gap left after converting each scaled value to Money is added to the last
            // discount.
            var difference = availableDiscount - product.TotalDiscount;
            if (System.Math.Abs(difference) > double.Epsilon)
            {
                var lastDiscount = product.Discounts.Last();
                var amount = lastDiscount.Discount + difference;
                lastDiscount.Discount = Money.FromDouble(amount);
            }
        }

        public double CalculateAvailableBonusDiscount(PurchaseProduct product)
        {
            var totalDiscount = product.Discounts.Sum(d => d.Discount);

            // The same room less every discount already on the line; without MinPrice the whole
            // remainder counts. Example: 1000 - 75 - 25 - 900 gives 0.
            var availableAmount = product.Amount - totalDiscount - (product.MinPrice.HasValue ? product.Quantity * product.MinPrice.Value : 0);

            if (availableAmount < 0)
            {
                availableAmount = 0;
            }

            return availableAmount;
        }
    }
}
