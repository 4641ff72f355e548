/*
 * Holds one shared, process-wide, mutable list of entity namespace and name pairs.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Storage
{
    public static class EntityModulesNamespacesMapper
    {
        public static List<(string EntityNamespace, string EntityName)> ModuleEntityTypes = new List<(string, string)>();
    }
}
