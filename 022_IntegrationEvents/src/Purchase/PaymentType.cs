namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public enum PaymentType
    {
        Cash,
        CreditCard,
        Bonus,
        GiftCard,
        PromoGiftCard,
        PaymentOrder
    }
}
