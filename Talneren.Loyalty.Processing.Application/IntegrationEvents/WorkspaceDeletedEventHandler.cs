/*
 * Handles a deleted workspace in three steps: it passes the deletion to the event bus service,
 * removes the workspace record from the workspace store, and then deletes the workspace's data
 * from the main storage. Any exception is logged and swallowed, so a failing step skips the later
 * ones and the caller never sees the failure.
 */
using Microsoft.Extensions.Logging;
using Talneren.Loyalty.IntegrationEvents;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Workspaces.Application;
using Talneren.Loyalty.Processing.Workspaces.Domain;
using System;
using System.Linq;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents
{
    public class WorkspaceDeletedEventHandler: IIntegrationEventHandler<WorkspaceDeletedEvent>
    {
        private readonly IWorkspaceStorage _workspaceStorage;
        private readonly IStorage _storage;
        private readonly ILogger<WorkspaceDeletedEventHandler> _logger;
        private readonly ISendToEventBusService _sendToEventBus;

        public WorkspaceDeletedEventHandler(IStorage storage, IWorkspaceStorage workspaceStorage, ILogger<WorkspaceDeletedEventHandler> logger, ISendToEventBusService sendToEventBus)
        {
            _workspaceStorage = workspaceStorage;
            _storage = storage;
            _logger = logger;
            _sendToEventBus = sendToEventBus;
        }

        public void Handle(WorkspaceDeletedEvent @event)
        {
            try
            {
                _sendToEventBus.DeleteWorkspace(@event.WorkspaceId);
                // First throws when no workspace has this id; the catch then logs it after the bus
                // call has already gone out.
                var workspace = _workspaceStorage.Workspace.First(ws => ws.Id == @event.WorkspaceId);
                _workspaceStorage.Workspace.Remove(workspace);
                _workspaceStorage.SaveChanges();

                _storage.DeleteWorkspace();
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
            }
        }
    }

}
