/*
 * Workspace storage that is also a unit of work, a migrator and disposable, exposing the Workspace
 * entity set for queries and inserts.
 */
using System;

using Microsoft.EntityFrameworkCore;

using Talneren.Common;
using Talneren.Loyalty.Processing.Workspaces.Domain;

namespace Talneren.Loyalty.Processing.Workspaces.Application
{
    public interface IWorkspaceStorage : IUnitOfWork, IMigrator, IDisposable
    {
        public DbSet<Workspace> Workspace { get; set; }
    }
}
