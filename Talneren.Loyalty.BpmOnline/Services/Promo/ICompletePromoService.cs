/*
 * Declares a single CompleteExpired operation whose outcome is reported as a PromoActionResult.
 */
namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public interface ICompletePromoService
    {
        PromoActionResult CompleteExpired();
    }
}
