namespace Talneren.Loyalty.PersonalArea.Domain.Subscriptions
{
    /// <summary>
    /// Channel used to deliver subscription messages to a customer.
    /// </summary>
    public enum Channel
    {
        /// <summary>
        /// Values follow declaration order from zero, so reordering renumbers members.
        /// </summary>
        Email,
        Sms,
        Push,
        Viber,
        Telegram
    }
}
