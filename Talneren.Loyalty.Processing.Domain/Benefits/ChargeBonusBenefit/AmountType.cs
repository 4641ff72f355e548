namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{
    /// <summary>
    /// An unset AmountType defaults to Percent, whose value is zero.
    /// </summary>
    public enum AmountType
    {
        /// <summary>
        ///     Процент
        /// </summary>
        Percent = 0,

        /// <summary>
        ///     Постоянная величина
        /// </summary>
        Const = 1
    }
}
