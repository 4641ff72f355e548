/*
 * Purchase states; Purchase starts as New, or PartiallyPaid when payments exist.
 */
namespace Talneren.Loyalty.Core.DB.Enums
{
    public enum PurchaseStatus
    {
        New,
        PartiallyPaid,
        Completed,
        Canceled
    }
}
