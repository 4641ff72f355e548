/*
 * Looks up a brand by code. The card handler treats null as brand_not_found.
 */
using Talneren.Loyalty.PersonalArea.Domain;

namespace Talneren.Loyalty.PersonalArea.Application
{
    public interface IBrandStorage
    {
        Brand GetByCode(string code);
        
        Brand GetByCodeAsNoTracking(string code);
    }
}
