/*
 * Looks up a brand by code in a per-workspace memory cache. On a miss it loads the brand with an
 * untracked query and caches it for four hours, while a code that matches nothing is not cached.
 */
using System;
using System.Linq;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.EntityFrameworkCore;

namespace Talneren.Loyalty.Processing.Storage
{
    public class BrandStorage : IBrandStorage
    {
        private readonly IStorage _storage;
        private readonly IMemoryCache _memoryCache;
        public BrandStorage(IStorage storage, IMemoryCache memoryCache)
        {
            _storage = storage;
            _memoryCache = memoryCache;
        }

        public Brand GetByCode(string code)
        {
            string key=$"{_storage.WorkspaceId}_Brand_" + code;
            // A null or empty code selects the default brand by its id and caches it under that id
            // rather than under an empty code.
            if (string.IsNullOrEmpty(code))
                key = $"{_storage.WorkspaceId}_Brand_" + Application.Constants.DefaultBrand.Id;
            var res = _memoryCache.Get<Brand>(key);
            if (res == null)
            {
                if (string.IsNullOrEmpty(code))
                    res = _storage.Brand.AsNoTracking().FirstOrDefault(s => s.Id == Application.Constants.DefaultBrand.Id);
                else
                    res = _storage.Brand.AsNoTracking().FirstOrDefault(s => s.Code == code);
                if (res != null)
                {
                    _memoryCache.Set(key, res, new MemoryCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(4)
                    });
                }
            }

            return res;
        }
    }
}
