/*
 * Collects the distinct, non-empty segment ids referenced by purchase benefits. These are the
 * product segments of the bonus payment, percent bonus charge, discount and fixed price parts,
 * plus the segment of each benefit condition. Ids keep the order in which they were first met.
 */
using System;
using System.Collections.Generic;
using Talneren.Loyalty.IntegrationEvents.Promo;

namespace Talneren.Loyalty.BpmOnline.Services.UpdateSegmentService
{
    public class BenefitSegmentService
    {
        /// <summary>
        /// UpdateSegmentService passes this result on as product segment ids; an empty array gives
        /// an empty list.
        /// </summary>
        public static IList<Guid> GetSegments(PurchaseBenefitDto[] benefits)
        {
            var result = new List<Guid>();
            foreach (var benefit in benefits)
            {
                if (benefit.AllowBonusPayment.ProductSegmentId != Guid.Empty)
                {
                    AddUnique(result, benefit.AllowBonusPayment.ProductSegmentId);
                }

                if (benefit.ChargeBonus.PercentCharge.ProductSegmentId != Guid.Empty)
                {
                    AddUnique(result, benefit.ChargeBonus.PercentCharge.ProductSegmentId);
                }

                if (benefit.Discount.ProductSegmentId != Guid.Empty)
                {
                    AddUnique(result, benefit.Discount.ProductSegmentId);
                }

                if (benefit.FixedPrice.ProductSegmentId != Guid.Empty)
                {
                    AddUnique(result, benefit.FixedPrice.ProductSegmentId);
                }

                foreach (var conditionBase in benefit.BenefitConditions)
                {
                    if (conditionBase.SegmentId != Guid.Empty)
                    {
                        AddUnique(result, conditionBase.SegmentId);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A linear Contains check keeps the list free of duplicates while preserving insertion
        /// order. Empty Guids are filtered out by the caller, not here.
        /// </summary>
        private static void AddUnique(IList<Guid> list, Guid value)
        {
            if (!list.Contains(value))
            {
                list.Add(value);
            }
        }
    }
}
