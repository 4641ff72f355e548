/*
 * Holds one RabbitMQ cluster's host, credentials, virtual host and a priority number, with each
 * property marked for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace Talneren.Loyalty.BpmOnline.Services.Settings
{
    [DataContract]
    public class ClusterSettingsItem
    {
		[DataMember]
		public string RabbitMqHost { get; set; }

		[DataMember]
		public string RabbitMqUser { get; set; }

		[DataMember]
		public string RabbitMqPassword { get; set; }

		[DataMember]
		public string RabbitMqVirtualHost { get; set; }

		[DataMember]
		public int Priority { get; set; }
	}
}
