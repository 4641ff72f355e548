/*
 * Links a referral use, a referral promotion and a contact by Guid, with a used flag. It has only
 * a protected constructor.
 */
using System;

namespace Talneren.Loyalty.Core.DB.Model
{
    public class ReferralPromotionUsed : BaseEntity
    {
        public Guid ReferralUsedId { get; set; }
        public Guid ReferralPromotionId { get; set; }
        public Guid ContactId { get; set; }
        public bool IsUsed { get; set; }

        protected ReferralPromotionUsed()
        {
        }
    }
}
