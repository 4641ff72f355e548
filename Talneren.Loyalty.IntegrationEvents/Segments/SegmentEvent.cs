/*
 * Shared base for segment events: the segment id and name, the member ids added and removed, and
 * an All flag.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Segments
{
    public class SegmentEvent: EntityIntegrationEvent
    {
        public Guid SegmentId { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Members are sent as changes, added and removed ids, rather than as a full list.
        /// </summary>
        public Guid[] AddedIds { get; set; }
        public Guid[] RemovedIds { get; set; }
        public bool All { get; set; }
    }
}
