/*
 * Declares fetching testing data for one promo as a GetTestingDataResult.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public interface IGetTestingDataService
    {
        GetTestingDataResult GetTestingData(Guid promoId);
    }
}
