/*
 * Declares a factory that returns a migratable storage for a given workspace id.
 */
using System;

using Talneren.Common;

namespace Talneren.Loyalty.Processing.Workspaces.Application
{
    public interface IDataStorageFactory
    {
        IMigrator GetDataStorageForWorkspace(Guid workspaceId);
    }
}
