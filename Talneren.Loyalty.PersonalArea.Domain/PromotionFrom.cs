/*
 * Pairs a Data string with a ReferralProgram; the constructor sets Id, Data and Promo, and all of
 * them except Id stay publicly settable.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class PromotionFrom : BaseEntity
    {
        public string Data { get; set; }
        public ReferralProgram Promo { get; set; }
        public Guid PromoId { get; set; }

        protected PromotionFrom() { }
        public PromotionFrom(Guid id, string data, ReferralProgram promo)
        {
            Id = id;
            Data = data;
            Promo = promo;
        }
    }
}
