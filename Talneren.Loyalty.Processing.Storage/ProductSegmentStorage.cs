/*
 * Looks up a product segment by id through a memory cache in front of the storage context. Entries
 * are keyed per workspace and kept for ten minutes. Only segments that are found get cached.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Talneren.Loyalty.Processing.Application;

namespace Talneren.Loyalty.Processing.Storage
{
    public class ProductSegmentStorage : IProductSegmentStorage
    {
        private readonly IStorage _storage;
        private readonly IMemoryCache _memoryCache;

        public ProductSegmentStorage(IStorage storage, IMemoryCache memoryCache)
        {
            _storage = storage;
            _memoryCache = memoryCache;
        }

        public Domain.ProductSegment GetById(Guid id)
        {
            // For example, workspace W and id X give the key "W_ProductSegment_X".
            var cacheKey = $"{_storage.WorkspaceId}_{nameof(Domain.ProductSegment)}_{id}";
            var productSegment = _memoryCache.Get<Domain.ProductSegment>(cacheKey);
            if (productSegment == null)
            {
                // The query runs untracked, so the shared cached instance is detached from this
                // context.
                productSegment = _storage.ProductSegment.AsNoTracking().FirstOrDefault(s => s.Id == id);
                // A missing id stays uncached and returns null, so each such call hits the
                // database.
                if (productSegment != null)
                {
                    _memoryCache.Set(cacheKey, productSegment, new MemoryCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(10)
                    });
                }
            }
            return productSegment;
        }
    }
}
