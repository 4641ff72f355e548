/*
 * Stores and reads cached objects by key, optionally inside a schema, and gives each entry a
 * lifetime.
 */
using System;

namespace Talneren.Loyalty.Processing.Application
{
    public interface ICache
    {
        T Get<T>(string schema, string key);
        void Set(string schema, string key, object value, TimeSpan time);

        T Get<T>(string key);
        void Set(string key, object value, TimeSpan time);

    }
}
