/*
 * Records a referral use as three Guids: the promo code, the inviting side and the referral, with
 * no navigation objects.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class ReferralUsed : BaseEntity
    {
        public Guid PromocodeId { get; set; }

        public Guid InvitingId { get; set; }

        public Guid ReferralId { get; set; }

        public ReferralUsed(Guid promocodeId, Guid invitingId, Guid referralId)
        {
            PromocodeId = promocodeId;
            InvitingId = invitingId;
            ReferralId = referralId;
        }

        /// <summary>
        /// Use this overload to keep a known Id; the three-argument one sets only the three links.
        /// </summary>
        public ReferralUsed(Guid id, Guid promocodeId, Guid invitingId, Guid referralId)
        {
            Id = id;
            PromocodeId = promocodeId;
            InvitingId = invitingId;
            ReferralId = referralId;
        }

        protected ReferralUsed() { }
    }
}
