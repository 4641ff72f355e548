/*
 * Checks whether a contact belongs to a segment with a database existence query on every call,
 * without caching; both arguments must be non-null because their Id properties are read.
 */
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using System.Linq;

namespace Talneren.Loyalty.Processing.Storage
{
    public class ContactInSegmentStorage : IContactInSegmentStorage
    {
        private readonly IStorage _storage;

        public ContactInSegmentStorage(IStorage storage)
        {
            _storage = storage;
        }

        public bool ContactExistInSegment(Contact contact, ContactSegment segment)
        {
            return _storage.ContactInSegment.Any(e => e.ContactId == contact.Id && e.SegmentId == segment.Id);
        }
    }
}
