/*
 * Fetches a contact segment by id through a per-workspace memory cache, loading it untracked from
 * the database on a miss.
 */
using System;
using System.Linq;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.EntityFrameworkCore;

namespace Talneren.Loyalty.Processing.Storage
{
    public class ContactSegmentStorage : IContactSegmentStorage
    {
        private readonly IStorage _storage;
        private readonly IMemoryCache _memoryCache;
        public ContactSegmentStorage(IStorage storage, IMemoryCache memoryCache)
        {
            _storage = storage;
            _memoryCache = memoryCache;
        }

        public ContactSegment GetById(Guid id)
        {
            var key = $"{_storage.WorkspaceId}_ContactSegment_" + id;
            var res = _memoryCache.Get<ContactSegment>(key);
            if (res == null)
            {
                res = _storage.ContactSegment.AsNoTracking().FirstOrDefault(s => s.Id == id);
                if (res != null)
                {
                    // Segments expire ten minutes after being cached, far sooner than the other
                    // lookups here, so changes to a segment show up within that time; an id with
                    // no segment is not cached and is queried again on every call.
                    _memoryCache.Set(key, res, new MemoryCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(10)
                    });
                }
            }

            return res;
        }
    }
}
