/*
 * Exposes the Product that an implementing item refers to.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public interface ITargetProduct
    {
        public Product Product { get; }
    }
}
