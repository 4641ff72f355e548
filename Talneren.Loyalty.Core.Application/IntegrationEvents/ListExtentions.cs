/*
 * Merges GUIDs into a list that must already be sorted, skipping values it already holds.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents
{
    public static class ListExtentions
    {
        public static void AddUnique(this List<Guid> target, Guid[] forAdd)
        {
            foreach (var guid in forAdd)
            {
                var index = target.BinarySearch(guid);
                if (index < 0)
                {
                    // On a miss BinarySearch returns the bitwise complement of the insertion
                    // point, so ~index keeps the list in order.
                    target.Insert(~index, guid);
                }
            }
        }
    }
}
