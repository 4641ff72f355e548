using System;
using Talneren.Loyalty.Core.DB.Benefits;
using Talneren.Loyalty.Core.DB.Enums;
using Talneren.Loyalty.Core.DB.Structs;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Information about the use of the promotional code in the purchase
    /// </summary>
    public class PromoCodeInPurchase
    {
        /// <summary>
        /// Promotional code that was used during purchase
        /// </summary>
        public PromoCode PromoCode { get; protected set; }

        /// <summary>
        /// Promocode ID
        /// </summary>
        public Guid PromoCodeId { get; protected set; }

        /// <summary>
        /// PromoCodeId is copied from the code, so a null code throws. In storage a row is keyed by
        /// purchase plus PromoCodeId, so a code appears at most once per purchase.
        /// </summary>
        public PromoCodeInPurchase(PromoCode promoCode)
        {
            PromoCode = promoCode;
            PromoCodeId = promoCode.Id;
        }

        protected PromoCodeInPurchase()
        {
        }
    }
}
