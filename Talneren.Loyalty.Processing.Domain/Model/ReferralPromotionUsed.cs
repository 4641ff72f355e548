/*
 * Links a referral-use id and a referral promotion id with a flag telling whether that promotion
 * has been used, plus a contact id.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain.Model
{
    public class ReferralPromotionUsed : BaseEntity
    {
        public Guid ReferralUsedId { get; set; }

        public Guid ReferralPromotionId { get; set; }

        public Guid ContactId { get; set; }

        public bool IsUsed { get; set; }

        public ReferralPromotionUsed(
            Guid referralUsedId,
            Guid referralPromotionId,
            bool isUsed)
        {
            this.ReferralUsedId = referralUsedId;
            this.ReferralPromotionId = referralPromotionId;
            // ContactId is not set by this constructor and keeps its default until assigned.
            this.IsUsed = isUsed;
        }

        protected ReferralPromotionUsed()
        {
        }
    }
}
