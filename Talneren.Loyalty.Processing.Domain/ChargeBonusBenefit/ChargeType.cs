namespace Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit
{
    /// <summary>
    /// Тип начисления
    /// </summary>
    public enum ChargeType
    {
        /// <summary>
        /// Процент от суммы покупки
        /// </summary>
        PercentOfPurchase,
        /// <summary>
        /// Фиксированная сумма
        /// </summary>
        FixedCount
    }
}
