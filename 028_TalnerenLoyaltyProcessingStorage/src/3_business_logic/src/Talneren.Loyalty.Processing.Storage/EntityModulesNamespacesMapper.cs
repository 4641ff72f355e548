using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Storage
{
    public static class EntityModulesNamespacesMapper
    {
        public static List<(string EntityTypeName, string ModuleNamespace)> ModuleEntityTypes = new List<(string, string)>();
    }
}
