/*
 * Payment kinds with implicit numbering: Cash is 0, CreditCard is 1 and Bonus is 2.
 */
namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public enum PaymentType
    {
        Cash,
        CreditCard,
        Bonus
    }
}
