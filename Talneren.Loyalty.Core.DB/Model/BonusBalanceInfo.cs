using Talneren.Loyalty.Core.DB.Structs;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Neither balance has a setter or constructor here, so a new instance holds Money's default of
    /// zero for both.
    /// </summary>
    public class BonusBalanceInfo
    {

        /// <summary>
        /// Balance with respect to those bonuses that about to expire in 2 weeks.
        /// </summary>
        public Money Balance { get; }

        /// <summary>
        /// Balance, ignoring information about the waiting time for the cancellation of bonuses
        /// </summary>
        public Money TotalBalance { get; }
    }
}
