/*
 * Payment kinds numbered 0 to 5 in declared order, with Cash first.
 */
namespace Talneren.Loyalty.Core.DB.Enums
{
    public enum PaymentType
    {
        Cash,
        CreditCard,
        Bonus,
        GiftCard,
        PromoGiftCard,
        PaymentOrder,
    }
}
