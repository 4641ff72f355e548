/*
 * Supplies the available modules as a sequence of ModuleInfo items.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.ModulesWorker
{
    public interface IModuleConfigurationManager
    {
        IEnumerable<ModuleInfo> GetModules();
    }
}
