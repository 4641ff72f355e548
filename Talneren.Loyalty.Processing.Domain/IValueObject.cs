/*
 * Empty marker interface that tags domain types such as ConstCharge and PercentCharge as value
 * objects.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public interface IValueObject
    {
    }
}
