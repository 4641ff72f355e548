/*
 * Serves loyalty program settings by Id through an indexer. Reads go through a one-minute memory
 * cache in front of the settings table. Writes update or insert the row, save at once and drop the
 * stale cache entry.
 */
using System;
using Microsoft.Extensions.Caching.Memory;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.Processing.Application.Objects;

namespace Talneren.Loyalty.Processing.Application.Services.LoyaltyProgramConfiguration
{
    public class LoyaltyProgramConfiguration : ILoyaltyProgramConfiguration
    {
        private readonly IStorage _storage;
        private readonly IMemoryCache _memoryCache;

        public LoyaltyProgramConfiguration(IStorage storage, IMemoryCache memoryCache)
        {
            this._storage = storage;
            this._memoryCache = memoryCache;
        }

        public string this[string id]
        {
            get => LoadValue(id);
            set => SaveValue(id, value);
        }

        private string LoadValue(string id)
        {
            var cachedValue = _memoryCache.Get<string>(id);

            // A null value counts as a miss, so an Id with no row goes back to the database on
            // every read.
            if (cachedValue != null)
            {
                return cachedValue;
            }

            var loadValue = _storage.Setting.AsNoTracking().Where(x => x.Id == id).Select(x => x.Value).FirstOrDefault();

            // Entries expire one minute after being set, so changes made other than through
            // SaveValue may be read stale for up to a minute.
            _memoryCache.Set(id, loadValue, new MemoryCacheEntryOptions {AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(1)});

            return loadValue;
        }

        private void SaveValue(string id, string value)
        {
            // Tracked query, so the changed Value is picked up by SaveChanges.
            var setting = _storage.Setting.FirstOrDefault(x => x.Id == id);

            if (setting != null)
            {
                setting.Value = value;
                // The next read loads the new value. A new row needs no removal because a missing
                // Id is never cached as a non-null value.
                _memoryCache.Remove(id);
            }
            else
            {
                _storage.Setting.Add(new LoyaltyProgramSetting(id, value));
            }

            this._storage.SaveChanges();
        }
    }
}
