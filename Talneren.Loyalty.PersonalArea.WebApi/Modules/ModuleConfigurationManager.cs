/*
 * Loads the module list by deserializing a JSON file in the application's base directory into
 * ModuleInfo objects, matching property names regardless of case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Talneren.Loyalty.PersonalArea.Modules.Interfaces;

namespace Talneren.Loyalty.PersonalArea.Modules
{
    /// <summary>
    /// Reads the list of installed modules from the host's modules.json.
    /// </summary>
    public class ModuleConfigurationManager : IModuleConfigurationManager
    {
        public const string ModulesFilename = "modules.json";

        public IEnumerable<ModuleInfo> GetModules()
        {
            var path = Path.Combine(AppContext.BaseDirectory, ModulesFilename);
            // The file is read again on every call. A missing file throws, and a JSON null literal
            // makes this return null rather than an empty list.
            return JsonSerializer.Deserialize<List<ModuleInfo>>(File.ReadAllText(path),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
    }
}
