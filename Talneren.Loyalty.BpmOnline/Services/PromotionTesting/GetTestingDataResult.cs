/*
 * Outcome of gathering test data: a success flag, an error kind, exception text and the data.
 */
namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public class GetTestingDataResult
    {
        public bool Success { get; set; }
        public GetTestingDataError Error { get; set; }
        public string Message { get; set; }
        public TestingData Data { get; set; }
    }
}
