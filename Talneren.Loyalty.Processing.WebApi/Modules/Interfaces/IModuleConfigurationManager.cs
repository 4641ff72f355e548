/*
 * Declares a single call that returns the configured modules as ModuleInfo items.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.WebApi.Modules.Interfaces
{
    public interface IModuleConfigurationManager
    {
        IEnumerable<ModuleInfo> GetModules();
    }
}
