/*
 * Mirrors contact segments and their membership rows from integration events into storage. Both
 * handlers take the segment id from RecordId and fall back to SegmentId when RecordId is
 * Guid.Empty. A create adds the segment only if that id is new. An update renames the segment and
 * sets its All flag; when All is false, it also applies the event's removed and added contact ids
 * as ContactInSegment rows. If the segment is not stored yet, the update inserts it together with
 * its added ids. Each path ends in a single SaveChanges call.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.Core.Application;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.Segments.ContactSegment;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Application.ModelExtentions;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.ContactSegment
{
    public class ContactSegmentEventHandler : IIntegrationEventHandler<ContactSegmentCreatedEvent>,
                                                IIntegrationEventHandler<ContactSegmentUpdatedEvent>
    {
        private readonly IStorage _storage;
        public ContactSegmentEventHandler(IStorage storage)
        {
            _storage = storage;
        }
        public void Handle(ContactSegmentCreatedEvent @event)
        {
            var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.SegmentId;
            if (_storage.ContactSegment.Any(c => c.Id == id))
                return;
            var segment = new DB.Model.ContactSegment(id, @event.Name, @event.All);
            _storage.ContactSegment.Add(segment);
            _storage.SaveChanges();
        }
        public void Handle(ContactSegmentUpdatedEvent @event)
        {
            var segmentId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.SegmentId;
            var segment = _storage.ContactSegment.Find(segmentId);
            if (segment != null)
            {
                segment.Rename(@event.Name);
                segment.UpdateContactIds(@event.All);
                // When All is set, the removed and added id lists are not read here, and only the
                // segment itself is updated.
                if (!@event.All)
                {
                    if (@event.RemovedIds.Length > 0)
                    {
                        // The query is scoped to this segment, so rows for the same contacts in
                        // other segments stay in place.
                        var csKeysToDelete = _storage.ContactInSegment.Where(e => @event.RemovedIds.Contains(e.ContactId) && e.SegmentId == segmentId);
                        _storage.ContactInSegment.RemoveRange(csKeysToDelete);
                    }
                    if (@event.AddedIds.Length > 0)
                    {
                        // Reads which added ids already have a row for this segment, without
                        // tracking them, and sorts that list so the BinarySearch below is valid.
                        // For example, stored A and C with added C and D gives a list of C, and
                        // only D gets a new row.
                        var allAdded = _storage.ContactInSegment.AsNoTracking().Where(e => @event.AddedIds.Contains(e.ContactId) && e.SegmentId == segmentId)
                            .Select(e => e.ContactId)
                            .ToList();
                        allAdded.Sort();

                        foreach (var idToAdd in @event.AddedIds)
                        {
                            if (allAdded.BinarySearch(idToAdd) < 0)
                                _storage.ContactInSegment.Add(new ContactInSegment(idToAdd, segmentId));
                        }
                    }
                }
                _storage.SaveChanges();
            }
            else
            {
                // The new segment gets one row per added id with no existing-row check, and
                // RemovedIds is not used on this path.
                segment = new DB.Model.ContactSegment(segmentId, @event.Name, @event.All);
                _storage.ContactSegment.Add(segment);
                foreach (var id in @event.AddedIds)
                {
                    _storage.ContactInSegment.Add(new ContactInSegment(id, segmentId));
                }
                _storage.SaveChanges();
            }
        }
    }
}
