using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Talneren.Loyalty.Processing.Storage;
using Talneren.Loyalty.Processing.WebApi.Modules.Interfaces;

namespace Talneren.Loyalty.Processing.WebApi.Modules
{
    /// <summary>A module listed in the host's modules.json; the same members the storage reads.</summary>
    public class ModuleInfo : DbModuleInfo
    {
    }

    public static class GlobalConfiguration
    {
        public static IList<ModuleInfo> Modules { get; } = new List<ModuleInfo>();
    }

    /// <summary>Reads the list of installed modules from the host's modules.json (shipped empty).</summary>
    public class ModuleConfigurationManager : IModuleConfigurationManager
    {
        /// <summary>
        /// Reads modules.json from the base directory on every call. A missing file throws, and a
        /// file holding just null returns null rather than an empty list.
        /// </summary>
        public IEnumerable<ModuleInfo> GetModules() => JsonSerializer.Deserialize<List<ModuleInfo>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "modules.json")), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
    }
}
