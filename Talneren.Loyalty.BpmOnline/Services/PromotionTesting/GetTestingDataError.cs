/*
 * Failure codes for getting testing data: Default is 0, then NoSuitableContact is 1 and
 * NoSuitableShop is 2 by implicit numbering.
 */
namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public enum GetTestingDataError
    {
        Default = 0,
        NoSuitableContact,
        NoSuitableShop,
    }
}
