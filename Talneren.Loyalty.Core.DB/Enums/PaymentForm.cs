/*
 * Payment forms; Purchase uses FullPayment when none is given.
 */
namespace Talneren.Loyalty.Core.DB.Enums
{
    public enum PaymentForm
    {
        FullPayment,
        Credit,
        InstallmentPlan
    }
}
