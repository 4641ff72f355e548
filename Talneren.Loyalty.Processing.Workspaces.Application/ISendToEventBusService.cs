/*
 * Declares a service that registers a workspace with its storage, removes a workspace by id, and
 * creates send tasks that run under a stopping token.
 */
using System;
using System.Threading;

using Talneren.Common;

namespace Talneren.Loyalty.Processing.Workspaces.Application
{
    public interface ISendToEventBusService
    {
        void AddWorkspace(Guid workspaceId, IMigrator storage);

        void DeleteWorkspace(Guid workspaceId);

        void CreateSendToEventBusTasks(CancellationToken stoppingToken);
    }
}
