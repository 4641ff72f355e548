/*
 * Referral program entity: a name, a period from BeginDate to EndDate, a promo-code pool and an
 * active flag, all publicly settable.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain.Model
{
    public class ReferralProgram : BaseEntity
    {
        public string Name { get; set; }

        public DateTime BeginDate { get; set; }

        public DateTime EndDate { get; set; }

        public PromoCodePool ReferralPoolPromo { get; set; }

        public Guid ReferralPoolPromoId { get; set; }

        public bool IsActive { get; set; }

        protected ReferralProgram()
        {

        }

        public ReferralProgram(
            Guid id,
            string name,
            DateTime beginDate,
            DateTime endDate,
            PromoCodePool pool)
        {
            this.Id = id;
            this.Name = name;
            this.BeginDate = beginDate;
            this.EndDate = endDate;
            this.ReferralPoolPromo = pool;
            // A new program starts active. ReferralPoolPromoId is not set here, only the pool
            // object, so the id keeps its default until something assigns it.
            this.IsActive = true;
        }
    }
}
