/*
 * Computes one balance as a double from lists of charges and expenses, evaluated at the given
 * date.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.PersonalArea.Application.Services.BonusBalance
{
    public interface ICalculateBonusBalanceService
    {
        double CalculateBalance(IList<ChargeDto> charges, IList<ExpenseDto> expenses, DateTime date);
    }
}
