/*
 * Declares calculating RFM for one Contact and returning a Contact.
 */
namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
    public interface IRFMCalculateService
    {
        Contact CalculateRFM(Contact contact);
    }
}
