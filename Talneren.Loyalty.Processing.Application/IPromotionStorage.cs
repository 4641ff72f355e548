/*
 * Supplies the root promo group for a purchase, with confirmed defaulting to false.
 * AttachRootPromoGroup takes that root back, as the completion handler does right after fetching
 * it.
 */
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application
{

    public interface IPromotionStorage
    {
        PromoGroupWithActiveBenefits GetRootPromoGroup(Purchase purchase, bool confirmed = false);

        void AttachRootPromoGroup(PromoGroup root);
    }
}
