namespace Talneren.Loyalty.PersonalArea.Storage
{
	using System.Collections.Generic;
	using System.Reflection;

	/// <summary>
	/// Describes one module installed in the database.
	/// </summary>
	public class DbModuleInfo
	{
		/// <summary>
		/// Id модуля, задается на сервере при установке модуля
		/// </summary>
		public string Id { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Модуль является частью приложения и устанавливется вместе с ним
		/// </summary>
		public bool IsBundledWithHost { get; set; }

		public System.Version Version { get; set; }

		// Регистрируется только в процессе работы приложения
		[System.Text.Json.Serialization.JsonIgnore]
		public System.Reflection.Assembly Assembly { get; set; }
	}

	/// <summary>
	/// Инфо о модулях, установленных в базе
	/// Заполняется в процессе работы сервиса расширений
	/// </summary>
	public static class DBModulesConfiguration
	{
		/// <summary>
		/// Process-wide list shared by all callers; starts empty until modules are registered.
		/// </summary>
		public static IList<DbModuleInfo> Modules { get; set; } = new List<DbModuleInfo>();
	}
}
