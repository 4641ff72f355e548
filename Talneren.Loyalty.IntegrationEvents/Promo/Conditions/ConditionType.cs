/*
 * Lists promo condition kinds: by amount or by quantity.
 */
namespace Talneren.Loyalty.IntegrationEvents.Promo.Conditions
{
    public enum ConditionType
    {
        Amount,
        Quantity
    }
}
