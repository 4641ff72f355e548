namespace Talneren.Loyalty.IntegrationEvents.Contact
{
    public enum Channel
    {
        Email,
        Sms,
        Push,
        Viber,
        Telegram
    }
}
