/*
 * Handles a workspace-deleted event by clearing that workspace's processing data and its stored
 * workspace record. It resolves the workspace's data storage, calls the event-bus service's
 * DeleteWorkspace, deletes the processing data, then removes and saves the workspace entry, in
 * that order. Failures at any step are logged, not rethrown.
 */
using System;
using System.Linq;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Workspaces.Application;
using Microsoft.Extensions.Logging;
using Talneren.Loyalty.IntegrationEvents;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents
{
    public class ProcessingDeletedEventHandler : IIntegrationEventHandler<WorkspaceDeletedEvent>
    {
        readonly IWorkspaceStorage _workspaceStorage;
        readonly IDataStorageFactory _dataStorageFactory;
        readonly ILogger<ProcessingDeletedEventHandler> _logger;
        readonly ISendToEventBusService _sendToEventBus;
        
        public ProcessingDeletedEventHandler(
            IDataStorageFactory dataStorageFactory,
            IWorkspaceStorage workspaceStorage,
            ILogger<ProcessingDeletedEventHandler> logger,
            ISendToEventBusService sendToEventBus)
        {
            _workspaceStorage = workspaceStorage;
            _dataStorageFactory = dataStorageFactory;
            _logger = logger;
            _sendToEventBus = sendToEventBus;
        }
        public void Handle(WorkspaceDeletedEvent @event)
        {
            try
            {
                // A storage that is not an IStorage throws here, before any deletion happens; the
                // catch below logs it.
                var dataStorage = (IStorage) _dataStorageFactory.GetDataStorageForWorkspace(@event.WorkspaceId);
                _sendToEventBus.DeleteWorkspace(@event.WorkspaceId);
                dataStorage.DeleteProcessing();
                // First throws if no workspace has this Id; by then processing data is already
                // deleted, and the catch only logs it.
                var workspace = _workspaceStorage.Workspace.First(ws => ws.Id == @event.WorkspaceId);
                _workspaceStorage.Workspace.Remove(workspace);
                _workspaceStorage.SaveChanges();
            }
            catch (Exception e)
            {
                // Swallowing the exception means the caller sees every event as handled, even
                // after a partial deletion.
                _logger.LogError(e, e.Message);
            }
        }
    }
}
