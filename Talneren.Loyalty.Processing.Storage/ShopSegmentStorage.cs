/*
 * Returns a shop segment by id for the current workspace. A cached copy is served when present,
 * and otherwise the segment is read from storage without change tracking.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using System;
using System.Linq;

namespace Talneren.Loyalty.Processing.Storage
{
    public class ShopSegmentStorage : IShopSegmentStorage
    {
        private readonly IStorage _storage;
        private readonly IMemoryCache _memoryCache;

        public ShopSegmentStorage(IStorage storage, IMemoryCache memoryCache)
        {
            _storage = storage;
            _memoryCache = memoryCache;
        }

        /// <summary>
        /// The key combines workspace and segment id, so workspaces never share entries. Only found
        /// segments are cached, for ten minutes after storing. An unknown id queries storage on
        /// every call and returns null.
        /// </summary>
        public ShopSegment GetById(Guid id)
        {
            var key = $"{_storage.WorkspaceId}_ShopSegment_{id}";
            var shopSegment = _memoryCache.Get<ShopSegment>(key);

            if (shopSegment == null)
            {
                shopSegment = _storage.ShopSegment.AsNoTracking().FirstOrDefault(s => s.Id == id);

                if (shopSegment != null)
                {
                    _memoryCache.Set(key, shopSegment, new MemoryCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(10)
                    });
                }
            }

            return shopSegment;
        }
    }
}
