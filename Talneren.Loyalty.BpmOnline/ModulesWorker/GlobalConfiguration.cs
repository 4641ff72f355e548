/*
 * A static, process-wide list of modules, each a name with its assembly, which callers add to and
 * read from.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Talneren.Loyalty.BpmOnline.ModulesWorker
{
    public static class GlobalConfiguration
    {
        public static IList<ModuleInfo> Modules { get; } = new List<ModuleInfo>();
    }

    public class ModuleInfo
    {
        public string Name { get; set; }

        public Assembly Assembly { get; set; }
    }
}
