/*
 * Keeps a local copy of contact segments and their membership rows in step with segment create and
 * update events, through the injected storage. Create only inserts the segment row, and only when
 * its id is new. Update renames the segment and sets its all-contacts flag, then, unless the
 * segment covers all contacts, turns the removed and added id lists into membership deletions and
 * insertions. An update for an unknown segment creates the segment together with memberships for
 * its added ids. Each handler ends with a single SaveChanges call, so all of its changes are saved
 * together.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.IntegrationEvents.Segments.ContactSegment;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Domain;
using System.Linq;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.ContactSegment
{
    public class ContactSegmentEventHandler : IIntegrationEventHandler<ContactSegmentCreatedEvent>, IIntegrationEventHandler<ContactSegmentUpdatedEvent>
    {
        private readonly IStorage _storage;

        public ContactSegmentEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(ContactSegmentCreatedEvent @event)
        {
            // Returning early on a known id turns a redelivered create event into a no-op.
            var segmentExists = _storage.ContactSegment.Any(c => c.Id == @event.SegmentId);

            if (segmentExists)
            {
                return;
            }

            var segment = new Domain.ContactSegment(@event.SegmentId, @event.Name, @event.All);
            _storage.ContactSegment.Add(segment);
            _storage.SaveChanges();
        }

        public void Handle(ContactSegmentUpdatedEvent @event)
        {
            var segment = _storage.ContactSegment.Find(@event.SegmentId);

            if (segment != null)
            {
                segment.Rename(@event.Name);
                segment.UpdateContactIds(@event.All);

                // When All is true, membership rows are left as they are and both id lists are
                // ignored.
                if (!@event.All)
                {
                    if (@event.RemovedIds.Length > 0)
                    {
                        // Ids that match no stored contact are dropped here, so the deletion only
                        // targets rows for known contacts in this segment.
                        var removedIds = _storage.Contact
                            .AsNoTracking()
                            .Where(c => @event.RemovedIds.Contains(c.Id))
                            .Select(c => c.Id)
                            .ToList();

                        var removedContacts = _storage.ContactInSegment
                            .Where(e => removedIds.Contains(e.ContactId) && e.SegmentId == @event.SegmentId);

                        _storage.ContactInSegment.RemoveRange(removedContacts);
                    }

                    if (@event.AddedIds.Length > 0)
                    {
                        var addedIds = _storage.Contact
                            .AsNoTracking()
                            .Where(c => @event.AddedIds.Contains(c.Id))
                            .Select(c => c.Id)
                            .ToList();

                        // Finds which added contacts already belong to the segment, so a repeated
                        // add inserts no duplicate pair. Sorting makes BinarySearch valid: for
                        // added [3,5,9] and existing [9,5], the sorted list is [5,9], only 3 gives
                        // a negative index, and only 3 is inserted.
                        var addedIdsInSegment = _storage.ContactInSegment
                            .AsNoTracking()
                            .Where(e => addedIds.Contains(e.ContactId) && e.SegmentId == @event.SegmentId)
                            .Select(e => e.ContactId)
                            .ToList();

                        addedIdsInSegment.Sort();

                        foreach (var id in addedIds)
                        {
                            if (addedIdsInSegment.BinarySearch(id) < 0)
                            {
                                _storage.ContactInSegment.Add(new ContactInSegment(id, @event.SegmentId));
                            }
                        }
                    }
                }

                _storage.SaveChanges();
                return;
            }

            // An update for an unseen segment acts as a create; RemovedIds is ignored, and the
            // added ids are stored whatever the value of All.
            segment = new Domain.ContactSegment(@event.SegmentId, @event.Name, @event.All);
            _storage.ContactSegment.Add(segment);

            var existingIds = _storage.Contact
                .AsNoTracking()
                .Where(c => @event.AddedIds.Contains(c.Id))
                .Select(c => c.Id)
                .ToList();

            // The segment is new, so none of these pairs can already exist and no lookup is done.
            foreach(var id in existingIds)
            {
                _storage.ContactInSegment.Add(new ContactInSegment(id, @event.SegmentId));
            }

            _storage.SaveChanges();
        }
    }
}
