/*
 * Serializable settings for the message-queue connection and the processing endpoint. The exchange
 * and queue names carry defaults that a freshly constructed instance starts with.
 */
using System.Runtime.Serialization;

namespace Talneren.Loyalty.BpmOnline.Services.Settings
{
    [DataContract]
    public class ProcessingSettings
    {
        [DataMember]
        public string RabbitMqHost { get; set; }

        [DataMember]
        public string RabbitMqUser { get; set; }

        [DataMember]
        public string RabbitMqPassword { get; set; }

        [DataMember]
        public string RabbitMqVirtualHost { get; set; }

        /// <summary>
        /// These two initializers apply to new ProcessingSettings(), which
        /// ProcessingSettingsStorage returns when no settings row is found.
        /// </summary>
        [DataMember]
        public string RabbitMqExchangeName { get; set; } = "talneren.loyalty";

        [DataMember]
        public string RabbitMqQueueName { get; set; } = "bpm";

        [DataMember]
        public string ProcessingUrl { get; set; }

        [DataMember]
        public string AuthToken { get; set; }
    }
}
