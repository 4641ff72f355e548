/*
 * Integration event payload for an updated contact segment, carrying the same four fields as the
 * creation event.
 */
using System;
using Talneren.Common.Events;

namespace Talneren.Loyalty.IntegrationEvents.ContactSegment
{
    public class ContactSegmentUpdatedEvent : IntegrationEvent
    {
        public Guid SegmentId { get; set; }
        public string Name { get; set; }
        public Guid[] ContactIds { get; set; }
        public bool AllContacts { get; set; }
    }
}
