/*
 * Plain data holder for one referral bonus charge: the contact, movement operation, bonus source
 * and type, start and finish dates, bonus name and amount.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.ReferralProgramCharging
{
    public class ReferralBonusChargement
    {
        public Guid ContactId { get; set; }
        public Guid MovementOperationId { get; set; }
        public Guid BonusSourceId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
        public Guid BonusTypeId { get; set; }
        public string BonusName { get; set; }
        public double BonusAmount { get; set; }
    }
}
