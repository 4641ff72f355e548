namespace Talneren.Loyalty.BpmOnline.Services.ChargeBonus
{
    /// <summary>
    /// Тип срока действия бонусов.
    /// </summary>
    public enum ValidityType
    {
        /// <summary>
        /// В месяцах.
        /// </summary>
        Months = 0,

        /// <summary>
        /// В днях.
        /// </summary>
        Days = 1
    }
}
