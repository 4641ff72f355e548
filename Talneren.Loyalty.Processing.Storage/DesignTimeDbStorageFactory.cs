/*
 * Builds a DbStorage that uses PostgreSQL through Npgsql, so Entity Framework Core design-time
 * tooling can create the context without the application's runtime setup.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Talneren.Loyalty.Processing.Storage
{
    public class DesignTimeDbStorageFactory : IDesignTimeDbContextFactory<DbStorage>
    {
        /// <summary>
        /// The args are ignored; every call uses the same fixed connection string.
        /// </summary>
        public DbStorage CreateDbContext(string[] args)
        {
            var connectionString = "Host=localhost;Port=5432;Database=Data;Username=app_user;Password=<password>";

            return new DbStorage(new DbContextOptionsBuilder<DbStorage>()
                .UseNpgsql(connectionString).Options);
        }
    }
}
