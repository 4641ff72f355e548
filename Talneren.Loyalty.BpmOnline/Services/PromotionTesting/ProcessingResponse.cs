/*
 * Raw reply of ProcessingRequestService.Send; Data holds the response body text and is filled only
 * on HTTP 200.
 */
using System.Net;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public class ProcessingResponse : IProcessingResponse
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public HttpStatusCode ErrorCode { get; set; }
        public string Data { get; set; }
    }
}
