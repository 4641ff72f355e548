/*
 * Lists payment forms, and FullPayment, with value 0, is the default.
 */
namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public enum PaymentForm
    {
        FullPayment,
        Credit,
        InstallmentPlan
    }
}
