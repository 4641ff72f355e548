/*
 * Reconnects the RabbitMQ event bus with the given options and turns any failure into a
 * ReconnectResult, so no exception reaches the caller. The injected IEventBus is cast to
 * EventBusRabbitMq first. A BrokerUnreachableException is sorted into host, credentials or port
 * errors by its innermost cause, and every other failure reports ItemUnknown.
 */
using RabbitMQ.Client.Exceptions;
using Talneren.Common.Events;
using Talneren.Common.EventBusRabbitMq;

namespace Talneren.Loyalty.BpmOnline.Services
{
    public class EventBusReconnectService
    {
        private readonly IEventBus _eventBus;

        public EventBusReconnectService(IEventBus eventBus)
        {
            _eventBus = eventBus;
        }
        
        public ReconnectResult Reconnect(RabbitMqOptions options)
        {
            try
            {
                ((EventBusRabbitMq) _eventBus).Reconnect(options);
                return new ReconnectResult
                {
                    IsSuccess = true
                };
            }
            catch (BrokerUnreachableException e)
            {
                // GetBaseException follows the InnerException chain to its innermost exception, so
                // the error is classified by root cause rather than by the wrapper.
                var baseException = e.GetBaseException();
                
                var result = new ReconnectResult
                {
                    IsSuccess = false,
                    Error = Error.ItemUnknown,
                    Message = baseException.ToString()
                };

                // The first matching type sets Error, and a root cause of any other type keeps
                // ItemUnknown; Message carries the full text of the innermost exception in every
                // case.
                if (baseException is ConnectFailureException)
                {
                    result.Error = Error.ErrorHost;
                }
                else if (baseException is AuthenticationFailureException)
                {
                    result.Error = Error.ErrorUserOrPassword;
                }
                else if (baseException is System.Net.Sockets.SocketException)
                {
                    result.Error = Error.ErrorPort;
                }
                return result;
            }
            catch (System.Exception e)
            {
                // Also reached when the cast fails because the registered bus is not an
                // EventBusRabbitMq, which then reports ItemUnknown with the cast error text.
                return new ReconnectResult
                {
                    IsSuccess = false,
                    Error = Error.ItemUnknown,
                    Message = e.ToString()
                };
            }
        }

        public class ReconnectResult
        {
            public bool IsSuccess { get; set; }

            public Error Error { get; set; }
            
            public string Message { get; set; }
        }
    }
}
