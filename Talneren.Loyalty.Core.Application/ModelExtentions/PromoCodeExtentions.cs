/*
 * Marks a promo code used or unused and reassigns its contact, each by setting one property in
 * place.
 */
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class PromoCodeExtentions
    {
        public static void Use(this PromoCode promoCode)
        {
            promoCode.IsUsed = true;
        }
        
        /// <summary>
        /// Resets IsUsed, so the code counts as unused again.
        /// </summary>
        public static void CancelUse(this PromoCode promoCode)
        {
            promoCode.IsUsed = false;
        }
        public static void UpdateContact(this PromoCode promoCode, Contact contact)
        {
            promoCode.Contact = contact;
        }
    }
}
