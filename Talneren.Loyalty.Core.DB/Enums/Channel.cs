/*
 * Message channels; Email, value 0, is the default for unset fields.
 */
namespace Talneren.Loyalty.Core.DB.Enums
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
