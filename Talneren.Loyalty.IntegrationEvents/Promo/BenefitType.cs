/*
 * Lists promo benefit kinds, numbered from zero in the order declared.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo
{
    public enum BenefitType
    {
        Discount,
        ChargeBonus,
        AllowBonusPayment,
        FixedPrice
    }
}
