namespace Talneren.Loyalty.Processing.Domain.AllowBonusPaymentBenefit
{
    /// <summary>
    /// Тип списания бонусов
    /// </summary>
    public enum BonusPaymentBenefitType
    {
        /// <summary>
        /// Процент покупки
        /// </summary>
        PercentOfPurchase,
        /// <summary>
        /// Определенное кол-во бонусов
        /// </summary>
        FixedCount
    }
}
