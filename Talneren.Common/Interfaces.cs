/*
 * Contracts for a disposable unit of work that saves changes, a migration runner and an empty
 * connection marker.
 */
using System;

namespace Talneren.Common
{
    public interface IUnitOfWork : IDisposable
    {
        int SaveChanges();
    }

    public interface IMigrator
    {
        void ApplyMigrations();
    }

    public interface IConnection
    {
    }
}
