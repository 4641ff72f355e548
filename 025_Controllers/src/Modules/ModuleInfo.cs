using System;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Talneren.Loyalty.PersonalArea.Modules
{
    public class ModuleInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsBundledWithHost { get; set; }

        public Version Version { get; set; }

        [JsonIgnore]
        public Assembly Assembly { get; set; }
    }
}
