/*
 * Finds a shop by its string code.
 */
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application
{
    public interface IShopStorage
    {
        Shop GetByCode(string code);
    }
   
}
