/*
 * Event recording one tracked action of a contact at a given time, typed by ContactEventTypeDto.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Contact
{
    public class TrackContactEvent : EntityIntegrationEvent
    {
        public Guid ContactId { get; set; }
        public ContactEventTypeDto Type { get; set; }
        /// <summary>
        /// Nullable, so events not tied to a shop leave this null.
        /// </summary>
        public Guid? ShopId { get; set; }
        public DateTime DateTime { get; set; }
        /// <summary>
        /// Free-form payload kept as a string.
        /// </summary>
        public string Data { get; set; }
    }
    
    public class ContactEventTypeDto
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
    }
}
