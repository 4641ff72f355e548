/*
 * Contract for obtaining the installed modules as a sequence of ModuleInfo entries.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.PersonalArea.Modules.Interfaces
{
    public interface IModuleConfigurationManager
    {
        IEnumerable<ModuleInfo> GetModules();
    }
}
