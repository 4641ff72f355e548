/*
 * Works in two steps: it gathers per-key percent ranges from a root promo group for a purchase,
 * then turns them into one allowed amount per key.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public interface IAllowBonusPaymentService
    {
        Dictionary<string, AllowBonusAmount[]> GetAllowBonusPaymentPercents(PromoGroup rootPromoGroup, 
            Purchase purchase);

        /// <summary>
        /// Takes the dictionary built by GetAllowBonusPaymentPercents as its input.
        /// </summary>
        Dictionary<string, AllowBonusAmount> GetAllowBonusPaymentAmount(
            Dictionary<string, AllowBonusAmount[]> allowBonusPaymentPercents, Purchase purchase);
    }
}
