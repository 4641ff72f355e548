/*
 * Returns a contact's bonus balance information as of a given date, in a dictionary keyed by
 * string.
 */
namespace Talneren.Loyalty.Processing.Application.Services.BonusBalance
{
    using System;
    using System.Collections.Generic;

    public interface IBonusBalanceService
    {
        Dictionary<string, Domain.BonusBalanceInfo> GetBalance(DateTime date, Guid contactId);
    }
}
