/*
 * Exposes an integer Priority for promotion nodes.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public interface IPromoNode
    {
        int Priority { get; }
    }
}
