/*
 * Counts how many complete sets of benefit conditions a purchase satisfies. Each condition divides
 * a purchase or segment total, money amount or item quantity, by AmountFrom and truncates; the
 * result is the smallest count over all conditions, capped at one for OnceForPurchase. AmountTo
 * plays no part.
 */
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Benefits.Conditions;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public static class SetCounterService

    {
        public static int CountSets(Purchase purchase, IList<BenefitCondition> conditions, SetUsingType setUsingType, IProductInSegmentStorage productInSegmentStorage)
        {
            // No conditions count as one set.
            if (conditions == null || conditions.Count == 0) return 1;
            // The weakest condition limits the result: counts 3 and 2 give 2.
            var sets = conditions.Min(c => CountConditionSets(c, purchase, productInSegmentStorage));
            // OnceForPurchase turns any positive count into 1 and keeps 0.
            return setUsingType == SetUsingType.OnceForPurchase ? System.Math.Min(sets, 1) : sets;
        }

        private static int CountConditionSets(BenefitCondition condition, Purchase purchase, IProductInSegmentStorage productInSegmentStorage)
        {
            switch (condition.Type)
            {
                case ConditionType.Amount:
                    switch (condition.TargetType)
                    {
                        case TargetType.ForPurchase:
                            // Example: purchase amount 1250 with AmountFrom 500 gives 2.
                            return (int)System.Math.Truncate(purchase.Amount / condition.AmountFrom);
                        case TargetType.ForSegment:
                            // Only amounts of products in the condition's segment are summed.
                            var segmentAmount = 0.0;
                            foreach (var product in purchase.Products)
                            {
                                if (condition.Segment.ContainsProduct(product.Product, productInSegmentStorage))
                                {
                                    segmentAmount += product.Amount;
                                }
                            }
                            return (int)System.Math.Truncate(segmentAmount / condition.AmountFrom);
                    }
                    break;
                case ConditionType.Quantity:
                    switch (condition.TargetType)
                    {
                        case TargetType.ForPurchase:
                            return (int)System.Math.Truncate(purchase.Products.Sum(p => p.Quantity) / condition.AmountFrom);
                        case TargetType.ForSegment:
                            var segmentQuantity = 0.0;
                            foreach (var product in purchase.Products)
                            {
                                if (condition.Segment.ContainsProduct(product.Product, productInSegmentStorage))
                                {
                                    segmentQuantity += product.Quantity;
                                }
                            }
                            // Example: 7 segment items with AmountFrom 3 give 2 sets.
                            return (int)System.Math.Truncate(segmentQuantity / condition.AmountFrom);
                    }
                    break;
            }

            // A type or target not handled above counts as 0, which makes the whole result 0.
            return 0;
        }

    }
}
