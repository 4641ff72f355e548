/*
 * Declares a boolean license check and two integer counts, one of active contacts and one of
 * licenses.
 */
namespace Talneren.Loyalty.BpmOnline.Services.License
{
    public interface ILicenseService
    {
        bool CheckLicense();
        int CountActiveContacts();
        int CountLicenses();
    }
}
