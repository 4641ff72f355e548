namespace Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit
{
    /// <summary>
    /// Тип периода
    /// </summary>
    public enum PeriodType
    {
        /// <summary>
        /// месяцы
        /// </summary>
        Months,
        /// <summary>
        /// дни
        /// </summary>
        Days
    }
}
