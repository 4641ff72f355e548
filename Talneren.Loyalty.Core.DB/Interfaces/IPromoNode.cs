/*
 * Exposes a read-only integer Priority for implementing types.
 */
namespace Talneren.Loyalty.Core.DB.Interfaces
{
    public interface IPromoNode
    {
        public int Priority { get; }
    }
}
