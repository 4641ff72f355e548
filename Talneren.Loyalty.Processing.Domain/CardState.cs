/*
 * Loyalty card states: new, activated and blocked, stored as 0, 1 and 2.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public enum CardState
    {
        New = 0,
        Activated = 1,
        Blocked = 2
    }
}
