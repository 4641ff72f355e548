using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application
{

    public interface IPromotionStorage
    {
        ActiveBenefits GetBenefitsForPurchase(Purchase purchase);
    }
}
