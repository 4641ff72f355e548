/*
 * Pairs a string payload in Data with the ReferralProgram it belongs to, under its own Guid Id;
 * nothing here parses or checks Data.
 */
using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    public class PromotionFrom : BaseEntity
    {
        public string Data { get; set; }

        public ReferralProgram Promo { get; set; }

        protected PromotionFrom()
        {
        }

        public PromotionFrom(Guid id, string data, ReferralProgram promo)
        {
            Id = id;
            Data = data;
            Promo = promo;
        }
    }
}
