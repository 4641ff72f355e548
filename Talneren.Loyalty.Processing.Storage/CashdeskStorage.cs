/*
 * Resolves a cash desk by code, checking a per-workspace memory cache first and otherwise running
 * an untracked query, then caching a found desk for eight hours.
 */
using System;
using System.Linq;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.EntityFrameworkCore;

namespace Talneren.Loyalty.Processing.Storage
{
    public class CashdeskStorage : ICashdeskStorage
    {
        private readonly IStorage _storage;
        private readonly IMemoryCache _memoryCache;
        public CashdeskStorage(IStorage storage, IMemoryCache memoryCache)
        {
            _storage = storage;
            _memoryCache = memoryCache;
        }

        public Cashdesk GetByCode(string code)
        {
            // An empty code has no default here: the key ends with the raw code and the query
            // matches Code against it directly, and nothing is cached when no desk matches.
            string key=$"{_storage.WorkspaceId}_Cashdesk_" + code;
            var res = _memoryCache.Get<Cashdesk>(key);
            if (res == null)
            {
                res = _storage.Cashdesk.AsNoTracking().FirstOrDefault(s => s.Code == code);
                if (res != null)
                {
                    _memoryCache.Set(key, res, new MemoryCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(8)
                    });
                }
            }

            return res;
        }
    }
}
