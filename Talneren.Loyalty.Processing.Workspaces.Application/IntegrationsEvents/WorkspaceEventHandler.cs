/*
 * Handles a workspace-added integration event. Ids already stored are skipped. Otherwise the
 * handler records the workspace, migrates that workspace's own storage, saves, and then registers
 * the workspace with the event-bus sender.
 */
using System.Linq;

using Talneren.Loyalty.IntegrationEvents;

using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Workspaces.Domain;

namespace Talneren.Loyalty.Processing.Workspaces.Application.IntegrationsEvents
{
    public class WorkspaceEventHandler : IIntegrationEventHandler<WorkspaceAddedEvent>
    {
        private readonly IDataStorageFactory _dataStorageFactory;
        
        private readonly IWorkspaceStorage _workspaceStorage;
        
        private readonly ISendToEventBusService _sendToEventBusService;

        public WorkspaceEventHandler(IDataStorageFactory dataStorageFactory, IWorkspaceStorage workspaceStorage,
            ISendToEventBusService sendToEventBusService)
        {
            _dataStorageFactory = dataStorageFactory;
            _workspaceStorage = workspaceStorage;
            _sendToEventBusService = sendToEventBusService;
        }

        public void Handle(WorkspaceAddedEvent @event)
        {
            // Duplicate events are ignored, so a repeated delivery of the same id neither adds the
            // workspace again nor reruns migrations.
            if (_workspaceStorage.Workspace.Any(w => w.Id == @event.WorkspaceId))
            {
                return;
            }
            
            var workspace = new Workspace(@event.WorkspaceId);
            _workspaceStorage.Workspace.Add(workspace);

            // Migrations run before SaveChanges, so if ApplyMigrations throws, this call never
            // saves the new workspace row.
            var storage = _dataStorageFactory.GetDataStorageForWorkspace(workspace.Id);
            storage.ApplyMigrations();
            
            _workspaceStorage.SaveChanges();

            // Registration comes last, only after the save succeeds, and hands over the same
            // storage instance that was just migrated.
            _sendToEventBusService.AddWorkspace(workspace.Id, storage);
        }
    }
}
