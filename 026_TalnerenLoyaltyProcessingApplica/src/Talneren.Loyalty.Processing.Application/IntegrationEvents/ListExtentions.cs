using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents
{
    public static class ListExtentions
    {
        public static void AddUnique(this List<int> target, int[] forAdd)
        {
            foreach (var l in forAdd)
            {
                if(target.BinarySearch(l) >= 0) continue;
            
                target.Add(l);
            }
        }
    }
}
