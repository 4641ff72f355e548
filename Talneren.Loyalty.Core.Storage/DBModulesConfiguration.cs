/*
 * Holds a static, replaceable list of entries, each carrying one Assembly reference.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Talneren.Loyalty.Core.Storage
{
	public static class DBModulesConfiguration
	{
		public static IList<DbModuleInfo> Modules { get; set; } = new List<DbModuleInfo>();
	}

	public class DbModuleInfo
	{
		public Assembly Assembly { get; set; }
	}
}
