/*
 * Carries a success flag plus an error and message, all publicly settable.
 */
namespace Talneren.Common.EventBusRabbitMq
{
    public class ReconnectResult
    {
        public bool IsSuccess { get; set; }
        public Error Error { get; set; }
        public string Message { get; set; }
    }
}
