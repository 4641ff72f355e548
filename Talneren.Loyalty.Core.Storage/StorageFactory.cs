/*
 * Supplies Entity Framework Core design-time tooling with a DbStorage context configured for
 * PostgreSQL through Npgsql.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Talneren.Loyalty.Core.Storage {
	public class StorageFactory : IDesignTimeDbContextFactory<DbStorage> {
		/// <summary>
		/// The args array is ignored, so every call returns a new context built from the same fixed
		/// connection string.
		/// </summary>
		public DbStorage CreateDbContext(string[] args) {
			var optionsBuilder = new DbContextOptionsBuilder<DbStorage>();

			string connectionString = GetDatabaseConnectionString();

			optionsBuilder.UseNpgsql(connectionString);

			return new DbStorage(optionsBuilder.Options);
		}

		private static string GetDatabaseConnectionString() {
			return "Host=localhost;Port=5432;Database=loyalty_processing_core;Username=admin;Password=YOUR_PASSWORD";
		}
	}
}
