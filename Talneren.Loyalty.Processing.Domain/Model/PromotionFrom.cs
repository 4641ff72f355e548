/*
 * Entity tying a string Data value to a ReferralProgram; the public constructor sets the id and
 * both values, while the protected one leaves them unset.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain.Model
{
    public class PromotionFrom : BaseEntity
    {
        public string Data { get; set; }

        public ReferralProgram Promo { get; set; }

        protected PromotionFrom()
        {
        }

        public PromotionFrom(
            Guid id,
            string data,
            ReferralProgram promo)
        {
            this.Id = id;
            this.Data = data;
            this.Promo = promo;
        }
    }
}
