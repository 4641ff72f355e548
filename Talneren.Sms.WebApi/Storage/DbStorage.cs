/*
 * EF Core context storing SMS records. Each record's Result is mapped as an owned type in the same
 * table.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Sms.Application;
using Talneren.Sms.Domain;

namespace Talneren.Sms.Storage
{
    public class DbStorage : DbContext, IStorage
    {
        public DbStorage(DbContextOptions<DbStorage> options)
            : base(options)
        {
        }

        public DbSet<SmsInfo> Sms { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            builder.Entity<SmsInfo>().OwnsOne(x => x.Result);
        }

        public void Reset()
        {
            // Detaches all tracked entities, so later queries reload rows. Changes not yet saved
            // are dropped.
            ChangeTracker.Clear();
        }

        public void ApplyMigrations()
        {
            // Creates the database and tables only when they are absent. It applies no migrations.
            Database.EnsureCreated();
        }
    }
}
