/*
 * Holds settable options for connecting to RabbitMQ and naming its exchange and queue; the class
 * itself does no validation or defaulting.
 */
namespace Talneren.Common.EventBusRabbitMq
{
    public class RabbitMqOptions
    {
        public string HostName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string VirtualHost { get; set; }

        public string ExchangeName { get; set; }

        public string QueueName { get; set; }

        public bool StrictConsumeOrder { get; set; }
    }
}
