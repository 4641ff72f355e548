/*
 * Direction of a bonus operation, Charge or Expense, fixed at values 0 and 1.
 */
namespace Talneren.Loyalty.PersonalArea.Application.Queries.Bonus
{
    public enum BonusOperation
    {
        Charge = 0,
        Expense = 1
    }
}
