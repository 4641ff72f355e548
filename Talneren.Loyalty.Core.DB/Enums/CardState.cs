/*
 * Card states; New, value 0, is the default for unset fields.
 */
namespace Talneren.Loyalty.Core.DB.Enums
{
    public enum CardState
    {
        New,
        Activated,
        Blocked
    }
}
