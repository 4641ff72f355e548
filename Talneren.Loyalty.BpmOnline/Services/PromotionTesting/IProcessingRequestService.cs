/*
 * Declares sending a body string with a method string using the given ProcessingSettings,
 * returning a ProcessingResponse.
 */
using Talneren.Loyalty.BpmOnline.Services.Settings;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public interface IProcessingRequestService
    {
        ProcessingResponse Send(ProcessingSettings settings, string body, string method);
    }
}
