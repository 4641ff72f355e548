/*
 * Result of creating a test purchase, holding either calculation data or an error message with an
 * HTTP code; it starts unsuccessful and both SetError overloads keep it so.
 */
using System.Net;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public class CreatePurchaseResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public HttpStatusCode ErrorCode { get; set; }
        public CalculationData Data { get; set; }

        /// <summary>
        /// The caller has to set IsSuccess to true itself once the purchase succeeds.
        /// </summary>
        public CreatePurchaseResult()
        {
            IsSuccess = false;
        }

        public void SetError(IProcessingResponse errorResponse)
        {
            IsSuccess = false;
            ErrorMessage = errorResponse.Error;
            ErrorCode = errorResponse.ErrorCode;
        }

        /// <summary>
        /// This overload leaves ErrorCode as it was, so a code set earlier stays in place.
        /// </summary>
        public void SetError(string errorMessage)
        {
            IsSuccess = false;
            ErrorMessage = errorMessage;
        }
    }
}
