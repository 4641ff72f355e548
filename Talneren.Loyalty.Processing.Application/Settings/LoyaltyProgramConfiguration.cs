/*
 * Reads and writes loyalty program settings stored as strings, keeping converted values in a
 * memory cache for one minute. GetValue answers from the cache when it holds a non-null entry.
 * Otherwise it loads the string, converts it to the requested type and caches the result. SetValue
 * updates or inserts the row, saves it, and drops the cache entry for an updated id.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;

namespace Talneren.Loyalty.Processing.Application.Settings
{
    public class LoyaltyProgramConfiguration : ILoyaltyProgramConfiguration
    {
        private readonly IStorage _storage;
        private readonly IMemoryCache _memoryCache;

        public LoyaltyProgramConfiguration(IStorage storage, IMemoryCache memoryCache)
        {
            _storage = storage;
            _memoryCache = memoryCache;
        }

        public T GetValue<T>(string id)
        {
            var cachedValue = _memoryCache.Get(id);
            if (cachedValue != null)
            {
                return (T) cachedValue;
            }

            var valueString = _storage.Setting.AsNoTracking()
                .Where(x => x.Id == id)
                .Select(x => x.Value)
                .FirstOrDefault();

            var convertedValue = ChangeType<T>(valueString);

            _memoryCache.Set(id, convertedValue, TimeSpan.FromMinutes(1));

            return convertedValue;
        }

        public void SetValue(string id, string value)
        {
            var setting = _storage.Setting.FirstOrDefault(x => x.Id == id);

            if (setting != null)
            {
                setting.Value = value;
                _memoryCache.Remove(id);
            }
            else
            {
                _storage.Setting.Add(new LoyaltyProgramSetting(id, value));
            }

            _storage.SaveChanges();
        }

        private T ChangeType<T>(string value)
        {
            var typeOfT = typeof(T);

            // Primitives and strings go through Convert.ChangeType. Anything else, such as decimal
            // or a class, is parsed as JSON, so a stored "12.5" read as decimal gives 12.5.
            if (typeOfT.IsPrimitive || typeOfT == typeof(string) || typeOfT == typeof(bool))
            {
                return (T) Convert.ChangeType(value, typeOfT);
            }

            return JsonConvert.DeserializeObject<T>(value);
        }
    }
}
