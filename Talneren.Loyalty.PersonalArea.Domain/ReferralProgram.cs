/*
 * A referral program with a name, a date range from BeginDate to EndDate and a promo code pool.
 * Every property is publicly settable; the constructor marks the program active, and nothing else
 * here changes IsActive.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class ReferralProgram : BaseEntity
    {
        public string Name { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public PromoCodePool ReferralPoolPromo { get; set; }
        public Guid ReferralPoolPromoId { get; set; }
        public bool IsActive { get; set; }

        protected ReferralProgram() { }
        public ReferralProgram(Guid id, string name, DateTime beginDate, DateTime endDate, PromoCodePool pool)
        {
            Id = id;
            Name = name;
            BeginDate = beginDate;
            EndDate = endDate;
            ReferralPoolPromo = pool;
            IsActive = true;
        }
    }
}
