/*
 * Entity storing three ids for one referral use: PromocodeId, InvitingId and ReferralId, all taken
 * from the constructor and publicly settable.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain.Model
{
    public class ReferralUsed : BaseEntity
    {
        public Guid PromocodeId { get; set; }

        public Guid InvitingId { get; set; }

        public Guid ReferralId { get; set; }

        public ReferralUsed(
            Guid promocodeId,
            Guid invitingId,
            Guid referralId)
        {
            this.PromocodeId = promocodeId;
            this.InvitingId = invitingId;
            this.ReferralId = referralId;
        }

        protected ReferralUsed()
        {
        }
    }
}
