/*
 * Appends each Guid from the array to the list unless the list already holds it, so duplicates
 * within the array are also added once.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents
{
    public static class ListExtentions
    {
        public static void AddUnique(this List<Guid> target, Guid[] forAdd)
        {
            foreach (var l in forAdd)
            {
                if(target.Contains(l)) continue;
            
                target.Add(l);
            }
        }
    }
}
