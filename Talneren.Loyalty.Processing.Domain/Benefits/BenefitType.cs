/*
 * Kinds of promotion benefit: discount, bonus charge, bonus payment, fixed price.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits
{
    public enum BenefitType
    {
        Discount,
        ChargeBonus,
        AllowBonusPayment,
        FixedPrice
    }
}
