/*
 * Lists contact channels, and BulkEmail aliases Email, so both have value 0.
 */
namespace Talneren.Loyalty.IntegrationEvents.Contact
{
    public enum Channel
    {
        Email,
        BulkEmail = Email,
        Sms,
        Push,
        Viber,
        Telegram
    }
}
