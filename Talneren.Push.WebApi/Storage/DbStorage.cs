/*
 * EF Core context storing push records. Each record's Result is mapped as an owned type in the
 * same table.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Push.Application;
using Talneren.Push.Domain;

namespace Talneren.Push.Storage
{
    public class DbStorage : DbContext, IStorage
    {
        public DbStorage(DbContextOptions<DbStorage> options)
            : base(options)
        {
        }

        public DbSet<PushInfo> Push { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            builder.Entity<PushInfo>().OwnsOne(x => x.Result);
        }

        public void Reset()
        {
            // Detaches every tracked entity, so later queries load fresh instances. Changes not
            // yet saved are discarded.
            ChangeTracker.Clear();
        }

        public void ApplyMigrations()
        {
            // Creates the database and tables only if they are missing. It never migrates an
            // existing schema.
            Database.EnsureCreated();
        }
    }
}
