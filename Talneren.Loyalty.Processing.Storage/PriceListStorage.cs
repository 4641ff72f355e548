/*
 * Looks up a price list by id through a memory cache that sits in front of the storage context.
 * Entries are keyed by workspace, type and id, so different workspaces never share an entry. Found
 * entries expire ten minutes after they are stored.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Talneren.Loyalty.Processing.Application;

namespace Talneren.Loyalty.Processing.Storage
{
    public class PriceListStorage : IPriceListStorage
    {
        private readonly IStorage _storage;
        private readonly IMemoryCache _memoryCache;

        public PriceListStorage(IStorage storage, IMemoryCache memoryCache)
        {
            _storage = storage;
            _memoryCache = memoryCache;
        }

        public Domain.PriceList GetById(Guid id)
        {
            // For example, workspace W and id X give the key "W_PriceList_X".
            var cacheKey = $"{_storage.WorkspaceId}_{nameof(Domain.PriceList)}_{id}";
            var priceList = _memoryCache.Get<Domain.PriceList>(cacheKey);
            if (priceList == null)
            {
                // The query runs untracked, so the cached instance is not attached to this
                // context's change tracker.
                priceList = _storage.PriceList.AsNoTracking().FirstOrDefault(s => s.Id == id);
                // Misses are not cached, so an unknown id queries the database again on every call
                // and returns null.
                if (priceList != null)
                {
                    _memoryCache.Set(cacheKey, priceList, new MemoryCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(10)
                    });
                }
            }

            return priceList;
        }
    }
}
