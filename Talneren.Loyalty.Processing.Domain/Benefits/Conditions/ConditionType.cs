/*
 * Whether a benefit condition measures amount or quantity.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits.Conditions
{
    public enum ConditionType
    {
        Amount = 0,
        Quantity = 1
    }
}
