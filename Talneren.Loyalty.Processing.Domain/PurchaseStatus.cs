/*
 * Purchase status; UnCompleted is an alias of New, both equal to 0.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public enum PurchaseStatus
    {
        New = 0,
        PartiallyPaid = 1,
        Completed = 2,
        Canceled = 3,
        UnCompleted = New
    }
}
