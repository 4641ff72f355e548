/*
 * Carries the outcome of one SMS send: a success flag plus error text kept apart by source,
 * response or exception.
 */
namespace Talneren.Sms.Domain
{
    public class SendSmsResult
    {
        public bool Success { get; set; }

        public string ErrorFromResponse { get; set; }

        public string ErrorFromException { get; set; }
    }
}
