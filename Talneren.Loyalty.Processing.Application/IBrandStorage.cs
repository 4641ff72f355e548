/*
 * Finds a brand by its string code.
 */
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application
{
    public interface IBrandStorage
    {
        Brand GetByCode(string code);
    }
}
