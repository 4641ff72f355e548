/*
 * Declares a parameterless trigger that calculates RFM across all contacts.
 */
namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
    public interface IRFMCalculateInitiationService
    {
        void CalculateForAllContacts();
    }
}
