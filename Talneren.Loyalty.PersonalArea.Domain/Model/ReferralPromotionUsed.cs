/*
 * Links a contact, a ReferralUsed record and a referral promotion id by their Guids alone, with an
 * IsUsed flag; no navigation objects are kept, and every field stays publicly settable.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain.Model
{
    public class ReferralPromotionUsed : BaseEntity
    {
        public Guid ReferralUsedId { get; set; }
        public Guid ReferralPromotionId { get; set; }
        public Guid ContactId { get; set; }
        public bool IsUsed { get; set; }
        public ReferralPromotionUsed(Guid contactId, Guid referralUsedId, Guid referralPromotionId, bool isUsed)
        {
            ContactId = contactId;
            ReferralUsedId = referralUsedId;
            ReferralPromotionId = referralPromotionId;
            IsUsed = isUsed;
        }

        protected ReferralPromotionUsed() { }
    }
}
