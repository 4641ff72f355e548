using Talneren.Loyalty.PersonalArea.Storage;

namespace Talneren.Loyalty.PersonalArea.Modules
{
    /// <summary>A module listed in the host's modules.json; the same members the storage reads.</summary>
    public class ModuleInfo : DbModuleInfo
    {
    }
}
