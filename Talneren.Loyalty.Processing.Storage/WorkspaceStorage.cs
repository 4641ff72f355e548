/*
 * EF Core context over the workspace registry table, exposed through IWorkspaceStorage.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.Processing.Workspaces.Application;
using Talneren.Loyalty.Processing.Workspaces.Domain;

namespace Talneren.Loyalty.Processing.Storage
{
    public class WorkspaceStorage : DbContext, IWorkspaceStorage
    {
        public DbSet<Workspace> Workspace { get; set; }

        public WorkspaceStorage(DbContextOptions<WorkspaceStorage> options)
            : base(options)
        {
        }

        public void ApplyMigrations()
        {
            // EnsureCreated creates the database and its tables only when they are missing. It
            // runs no migrations and never alters an existing schema.
            Database.EnsureCreated();
        }
    }
}
