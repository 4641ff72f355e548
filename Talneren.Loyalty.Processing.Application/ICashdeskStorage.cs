/*
 * Finds a cashdesk by its string code.
 */
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application
{
    public interface ICashdeskStorage
    {
        Cashdesk GetByCode(string code);
    }
   
}
