/*
 * Reassigns the contact on a bonus expense, replacing any contact set before.
 */
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class BonusExpenseExentions
    {
        public static void UpdateContact(this BonusExpense bonusExpense, Contact contact)
        {
            bonusExpense.Contact = contact;
        }
    }
}
