/*
 * Describes a response outcome as a success flag, error text and an HttpStatusCode error code.
 */
using System.Net;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public interface IProcessingResponse
    {
        bool Success { get; }
        string Error { get; }
        HttpStatusCode ErrorCode { get; }
    }
}
