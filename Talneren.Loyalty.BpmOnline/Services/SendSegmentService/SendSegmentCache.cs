/*
 * Holds segment filters in a concurrent dictionary keyed by each filter's Id, so a filter can be
 * added once and later taken out by that key. It also exposes the internal backing array of a
 * List<T> through a delegate that is compiled once for each element type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.SendSegmentService
{
    public class SendSegmentCache : ISendSegmentCache
    {
        private readonly ConcurrentDictionary<Guid, SegmentFilter> _cache = new ConcurrentDictionary<Guid, SegmentFilter>();

        public bool TryRemove(Guid key, out SegmentFilter item)
        {
            return _cache.TryRemove(key, out item);
        }

        public bool TryAdd(SegmentFilter item)
        {
            // Keyed by item.Id. If that Id is already present, this returns false and keeps the
            // existing entry.
            return _cache.TryAdd(item.Id, item);
        }
    }

    public static class ListExtensions
    {
        public static T[] GetInternalArray<T>(this List<T> list)
        {
            return ArrayAccessor<T>.Getter(list);
        }

        private static class ArrayAccessor<T>
        {
            public static readonly Func<List<T>, T[]> Getter;

            static ArrayAccessor()
            {
                // Emits IL that reads List<T>'s private _items field, so callers get the list's
                // own storage array, not a copy. Its length is the list's capacity and can exceed
                // Count. The static constructor runs once per T, so this is built a single time
                // for each element type.
                var dm = new System.Reflection.Emit.DynamicMethod("get", System.Reflection.MethodAttributes.Static | System.Reflection.MethodAttributes.Public, System.Reflection.CallingConventions.Standard, typeof(T[]), new Type[] { typeof(List<T>) }, typeof(ArrayAccessor<T>), true);
                var il = dm.GetILGenerator();
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                il.Emit(System.Reflection.Emit.OpCodes.Ldfld, typeof(List<T>).GetField("_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
                il.Emit(System.Reflection.Emit.OpCodes.Ret);
                Getter = (Func<List<T>, T[]>)dm.CreateDelegate(typeof(Func<List<T>, T[]>));
            }
        }
    }
}
