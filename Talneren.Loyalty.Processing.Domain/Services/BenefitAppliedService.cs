/*
 * Decides whether a benefit applies by requiring every condition in the list to pass for the given
 * purchase and product.
 */
using Talneren.Loyalty.Processing.Domain.BenefitCondition;
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public interface IBenefitAppliedService
    {
        bool Check(IList<IBenefitCondition> conditions, Purchase purchase, PurchaseProduct product);
    }

    public class BenefitAppliedService : IBenefitAppliedService
    {
        public bool Check(IList<IBenefitCondition> conditions, Purchase purchase, PurchaseProduct product)
        {
            foreach (var condition in conditions)
            {
                // Stops at the first failing condition, so later conditions are never checked.
                if (!condition.Check(purchase, product))
                    return false;
            }

            // Reached when no condition failed, including when the list is empty.
            return true;
        }
    }
}
