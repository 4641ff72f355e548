/*
 * How a purchase is financed: full payment, credit or installment plan.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public enum PaymentForm
    {
        FullPayment = 0,
        Credit = 1,
        InstallmentPlan = 2
    }
}
