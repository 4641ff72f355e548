/*
 * Produces bonus expense records for a purchase paid with bonuses, wrapped in a Result. removeOld
 * defaults to false.
 */
using System.Collections.Generic;
using Talneren.Common;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Services
{
    public interface ICreateExpenseByBonusPaymentService
    {
        Result<List<BonusExpense>> PayByBonus(Purchase purchase, bool removeOld = false);
    }
}
