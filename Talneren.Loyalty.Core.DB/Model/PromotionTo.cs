/*
 * Holds a string payload in Data together with its ReferralProgram under a separate Guid Id; Data
 * is stored unparsed and unchecked.
 */
using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    public class PromotionTo : BaseEntity
    {
        public string Data { get; set; }

        public ReferralProgram Promo { get; set; }

        protected PromotionTo()
        {
        }

        public PromotionTo(Guid id, string data, ReferralProgram promo)
        {
            Id = id;
            Data = data;
            Promo = promo;
        }
    }
}
