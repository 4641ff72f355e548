/*
 * Contract for types that expose a read-only integer identifier.
 */
namespace Talneren.Loyalty.Processing.Domain.Interfaces
{
    public interface IHasId
    {
        int Id { get; }
    }
}
