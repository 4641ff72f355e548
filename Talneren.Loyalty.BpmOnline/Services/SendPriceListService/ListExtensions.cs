/*
 * Exposes a List<T>'s private backing array without copying, by reading its _items field through a
 * dynamically emitted accessor built once per element type.
 */
namespace Talneren.Loyalty.BpmOnline.Services.SendPriceListService
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Reflection.Emit;

    /// <summary>
    /// Способ быстрого получения внутреннего массива List.
    /// </summary>
    public static class ListExtensions
    {
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private static class ArrayAccessor<T>
        {
            /// <summary>
            /// Set once by the static constructor; each closed ArrayAccessor&lt;T&gt; has its own
            /// field, so the IL is emitted once per element type.
            /// </summary>
            public static readonly Func<List<T>, T[]> Getter;

            static ArrayAccessor()
            {
                var dm = new DynamicMethod(name: "get",
                    attributes: MethodAttributes.Static | MethodAttributes.Public,
                    callingConvention: CallingConventions.Standard,
                    returnType: typeof(T[]),
                    parameterTypes: new[] { typeof(List<T>) },
                    owner: typeof(ArrayAccessor<T>),
                    skipVisibility: true);

                var il = dm.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0); // Push list onto the stack
                il.Emit(OpCodes.Ldfld, typeof(List<T>).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance)); // Pop list, load _items
                il.Emit(OpCodes.Ret); // Pop _items and return it

                Getter = (Func<List<T>, T[]>)dm.CreateDelegate(typeof(Func<List<T>, T[]>));
            }
        }

        /// <summary>
        /// The returned array is the list's live storage: its Length is the capacity, which can
        /// exceed Count, and writes through it change the list.
        /// </summary>
        public static T[] GetInternalArray<T>(this List<T> list)
        {
            return ArrayAccessor<T>.Getter(list);
        }

    }
}
