/*
 * Scopes IMemoryCache entries to the current workspace by prefixing each key with the id from
 * IWorkspaceProvider, optionally followed by a schema. Each entry expires a fixed time after it is
 * written.
 */
using Microsoft.Extensions.Caching.Memory;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Workspaces.Domain.Interfaces;
using System;

namespace Talneren.Loyalty.Processing.Storage
{
    public class SharedMemoryCache : ICache
    {
        private readonly IMemoryCache _memoryCache;
        private readonly IWorkspaceProvider _workspaceProvider;

        public SharedMemoryCache(IMemoryCache memoryCache, IWorkspaceProvider workspaceProvider)
        {
            _memoryCache = memoryCache;
            _workspaceProvider = workspaceProvider;
        }

        /// <summary>
        /// The workspace is read at call time, so a value set under one workspace is not found
        /// under another.
        /// </summary>
        public T Get<T>(string schema, string key) => _memoryCache.Get<T>(GetWorkspaceSchemaKey(schema, key));
        public T Get<T>(string key) => _memoryCache.Get<T>(GetWorkspaceKey(key));

        /// <summary>
        /// The absolute expiry is counted from the write, and reads do not extend it.
        /// </summary>
        public void Set(string schema, string key, object value, TimeSpan time) =>
            _memoryCache.Set(GetWorkspaceSchemaKey(schema, key), value, new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = time
            });

        public void Set(string key, object value, TimeSpan time) =>
            _memoryCache.Set(GetWorkspaceKey(key), value, new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow =  time
            });

        /// <summary>
        /// Workspace 7, schema "orders" and key "x" give "7_orders_x".
        /// </summary>
        private string GetWorkspaceSchemaKey(string schema, string key)
        {
            var workspace = _workspaceProvider.GetCurrentWorkspaceId();
            return $"{workspace}_{schema}_{key}";
        }

        private string GetWorkspaceKey(string key)
        {
            var workspace = _workspaceProvider.GetCurrentWorkspaceId();
            return $"{workspace}_{key}";
        }
    }
}
