/*
 * Holds a single static, mutable list pairing type full names with namespace names, shared
 * process-wide.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.Core.Storage
{
	public static class EntityModulesNamespacesMapper
	{
		public static List<(string TypeFullName, string NamespaceName)> ModuleEntityTypes = new List<(string TypeFullName, string NamespaceName)>();
		
	}
}
