/*
 * Integration event payload for an updated product segment, carrying the same four fields as the
 * creation event.
 */
using System;
using Talneren.Common.Events;

namespace Talneren.Loyalty.IntegrationEvents.ProductSegment
{
    public class ProductSegmentUpdatedEvent : IntegrationEvent
    {
        public Guid SegmentId { get; set; }
        public string Name { get; set; }
        public Guid[] ProductIds { get; set; }
        public bool AllProducts { get; set; }
    }
}
