/*
 * Changes a promotion in place: turning it off, swapping its benefit list, or moving it to another
 * group with a new priority.
 */
using System.Collections.Generic;
using Talneren.Loyalty.Core.DB.Benefits;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class PromotionExtentions
    {
        /// <summary>
        /// Выключить акцию
        /// </summary>
        public static void Stop(this Promotion promotion)
        {
            promotion.IsActive = false;
        }
        
        public static void SetBenefits(this Promotion promotion, IList<PurchaseBenefit>  benefits)
        {
            // The list is assigned by reference, so later changes to the caller's list show on the
            // promotion.
            promotion.Benefits = benefits;
        }
        public static void UpdatePriority(this Promotion promotion, int priority, System.Guid groupId)
        {
            promotion.GroupId = groupId;
            promotion.Priority = priority;
        }
    }
}
