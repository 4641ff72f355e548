namespace Talneren.Loyalty.Processing.Application.Services.BonusBalance
{
    /// <summary>
    /// Bonus balance model.
    /// </summary>
    public class BonusBalanceDto
    {
        /// <summary>
        /// Current bonus balance that can be used for payment.
        /// </summary>
        /// <returns>Current bonus balance.</returns>
        public double BonusBalance { get; set; }

        /// <summary>
        /// Total bonus balance.
        /// </summary>
        /// <returns>Total bonus balance.</returns>
        public double TotalBonusBalance { get; set; }
    }
}
