/*
 * Returns a contact's bonus balances as of a given date, as balance DTOs keyed by string.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.PersonalArea.Application.Services.BonusBalance
{
    public interface IBonusBalanceService
    {
        Dictionary<string, BonusBalanceDto> GetBalance(DateTime date, Guid contactId);
    }
}
