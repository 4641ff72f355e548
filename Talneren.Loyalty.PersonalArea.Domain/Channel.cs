/*
 * Delivery channels a subscription can use, with fixed numeric values.
 */
namespace Talneren.Loyalty.PersonalArea.Domain
{
    public enum Channel
    {
        Email = 0,
        Sms = 1,
        Push = 2,
        Viber = 3,
        Telegram = 4
    }
}
