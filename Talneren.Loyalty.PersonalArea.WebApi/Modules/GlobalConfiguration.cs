/*
 * Holds a static list of module entries; the list reference cannot be replaced.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.PersonalArea.Modules
{
    public static class GlobalConfiguration
    {
        public static IList<ModuleInfo> Modules { get; } = new List<ModuleInfo>();
    }
}
