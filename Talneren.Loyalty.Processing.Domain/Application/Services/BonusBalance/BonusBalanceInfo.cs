/*
 * Holds two Money amounts, a balance and a total balance, which are set only at construction; the
 * parameterless constructor starts both at zero.
 */
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Services.BonusBalance
{
    public class BonusBalanceInfo
    {
        public Money Balance { get; }
        public Money TotalBalance { get; }
        /// <summary>
        /// Both values are stored as given, with no check relating one to the other.
        /// </summary>
        public BonusBalanceInfo(Money balance, Money totalBalance)
        {
            Balance = balance;
            TotalBalance = totalBalance;
        }
        public BonusBalanceInfo()
        {
            Balance = Money.FromDouble(0);
            TotalBalance = Money.FromDouble(0);
        }
    }
}
