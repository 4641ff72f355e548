using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.PersonalArea.Storage
{
    /// <summary>
    /// Holds one list shared by the whole process; nothing here checks for duplicate pairs, so
    /// repeated adds are all kept.
    /// </summary>
    public static class EntityModulesNamespacesMapper
    {
        /// <summary>
        /// list, where we can add all types from all Modules,
        /// with their's Entity Schemes.
        /// </summary>
        public static List<ValueTuple<String, String>> ModuleEntityTypes = new List<ValueTuple<string, string>>();
    }
}
