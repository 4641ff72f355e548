/*
 * Computes a single balance value from lists of charges and expenses as of a given date.
 */
namespace Talneren.Loyalty.Processing.Application.Services.BonusBalance
{
    using System;
    using System.Collections.Generic;

    public interface ICalculateBonusBalanceService
    {
        double CalculateBalance(IList<ChargeDto> charges, IList<ExpenseDto> expenses, DateTime date);
    }
}
