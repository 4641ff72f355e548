/*
 * Declares creating a purchase from JSON text, returning a CreatePurchaseResult.
 */
namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public interface ITestingPromotionService
    {
        CreatePurchaseResult CreatePurchase(string purchaseJson);
    }
}
