/*
 * Returns a shop by its code for the current workspace and keeps found shops in the memory cache.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using System;
using System.Linq;

namespace Talneren.Loyalty.Processing.Storage
{
    public class ShopStorage : IShopStorage
    {
        private readonly IStorage _storage;
        private readonly IMemoryCache _memoryCache;

        public ShopStorage(IStorage storage, IMemoryCache memoryCache)
        {
            _storage = storage;
            _memoryCache = memoryCache;
        }

        /// <summary>
        /// Keyed by workspace and code. A found shop stays cached for four hours after storing, so
        /// storage changes appear only after expiry. An unknown code hits storage on every call and
        /// yields null.
        /// </summary>
        public Shop GetByCode(string code)
        {
            var key = $"{_storage.WorkspaceId}_Shop_{code}";
            var shop = _memoryCache.Get<Shop>(key);

            if (shop == null)
            {
                shop = _storage.Shop.AsNoTracking().FirstOrDefault(s => s.Code == code);

                if (shop != null)
                {
                    _memoryCache.Set(key, shop, new MemoryCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(4)
                    });
                }
            }

            return shop;
        }
    }
}
