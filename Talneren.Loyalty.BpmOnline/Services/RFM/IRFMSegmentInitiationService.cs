/*
 * Declares segmenting all contacts, taking an INotificationChannel argument.
 */
namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
    public interface IRFMSegmentInitiationService
    {
        void SegmentAllContacts(INotificationChannel notificationChannel);
    }
}
