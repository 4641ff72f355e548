/*
 * Resolves bonus types by code or id through a memory cache keyed per workspace, and on a miss
 * loads them from the database with untracked queries. A code lookup finds the row, then goes
 * through GetById, so one entity is cached under both its code key and its id key. Entries expire
 * four hours after being set. A lookup that finds nothing is not cached and queries again next
 * time.
 */
using System;
using System.Linq;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.EntityFrameworkCore;

namespace Talneren.Loyalty.Processing.Storage
{
    public class BonusTypeStorage : IBonusTypeStorage
    {
        private readonly IStorage _storage;
        private readonly IMemoryCache _memoryCache;
        /// <summary>
        /// Prefixing with the workspace id keeps entries of different workspaces apart in one
        /// shared cache.
        /// </summary>
        private string KeyPrefix => $"{_storage.WorkspaceId}_BonusType_";
        public BonusTypeStorage(IStorage storage, IMemoryCache memoryCache)
        {
            _storage = storage;
            _memoryCache = memoryCache;
        }

        public BonusType GetByCode(string code)
        {
            string key=  KeyPrefix + code;
            // A null or empty code means the default bonus type, and this key matches the one
            // GetById builds for that id, so both methods share one entry.
            if (string.IsNullOrEmpty(code))
                key = KeyPrefix + Application.Constants.DefaultBonusType.Id;
            var res = _memoryCache.Get<BonusType>(key);
            if (res == null)
            {
                if (string.IsNullOrEmpty(code))
                    res = _storage.BonusType.AsNoTracking().FirstOrDefault(s => s.Id == Application.Constants.DefaultBonusType.Id);
                else
                    res = _storage.BonusType.AsNoTracking().FirstOrDefault(s => s.Code == code);
                if (res != null)
                {
                    res = GetById(res.Id);
                    _memoryCache.Set(key, res, new MemoryCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(4)
                    });
                }
            }

            return res;
        }

        public BonusType GetById(Guid id)
        {
            string key =  KeyPrefix + id;
            var res = _memoryCache.Get<BonusType>(key);
            if (res == null)
            {
                res = _storage.BonusType.AsNoTracking().FirstOrDefault(s => s.Id == id);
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
