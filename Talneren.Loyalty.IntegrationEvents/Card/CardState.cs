/*
 * Lists card states, and New, with value 0, is the default.
 */
namespace Talneren.Loyalty.IntegrationEvents.Card
{
    public enum CardState
    {
        New,
        Activated,
        Blocked
    }
}
