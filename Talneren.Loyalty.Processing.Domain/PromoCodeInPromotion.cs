/*
 * Links a promo code to a promotion by holding both the code and its Id.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain
{
    public class PromoCodeInPromotion
    {
        public PromoCode PromoCode { get; protected set; }
        public Guid PromoCodeId { get; protected set; }

        public PromoCodeInPromotion(PromoCode promoCode)
        {
            PromoCode = promoCode;
            // The Id is read when the object is built, so a null promoCode throws here.
            PromoCodeId = promoCode.Id;
        }

        protected PromoCodeInPromotion() { }
    }
}
