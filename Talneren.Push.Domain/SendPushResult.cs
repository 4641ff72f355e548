/*
 * Holds a send's success flag and its response or exception error text.
 */
namespace Talneren.Push.Domain
{
    public class SendPushResult
    {
        public bool Success { get; set; }
        public string ErrorFromResponse { get; set; }
        public string ErrorFromException { get; set; }
    }
}
