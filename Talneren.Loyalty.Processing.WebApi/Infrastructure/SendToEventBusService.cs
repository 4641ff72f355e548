/*
 * Spreads workspaces over one SendToEventBusTask per processor core. Each task polls its
 * workspaces' event logs and publishes to the event bus. A workspace id always hashes to the same
 * task, which lets DeleteWorkspace reach the task that AddWorkspace used.
 * CreateSendToEventBusTasks loads all workspaces, registers their storage and then starts every
 * task's loop. AddWorkspace and DeleteWorkspace keep the assignment up to date after that.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Workspaces.Application;
using Talneren.Loyalty.Processing.Workspaces.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talneren.Loyalty.Processing.WebApi.Infrastructure
{
    public class SendToEventBusService : ISendToEventBusService
    {
        private readonly IServiceProvider _services;
        private readonly int _cores;
        /// <summary>
        /// Indexed by task number; it holds exactly _cores entries, all created in the constructor.
        /// </summary>
        private readonly IList<SendToEventBusTask> _workspaceOnTasks;

        public SendToEventBusService(
            IServiceProvider serviceProvider,
            ILogger<EventBusHostedService> logger,
            IEventBus eventBus)
        {
            _services = serviceProvider;
            _cores = Environment.ProcessorCount;
            _workspaceOnTasks = new List<SendToEventBusTask>(_cores);
            for (var i = 0; i < _cores; i++)
            {
                _workspaceOnTasks.Add(new SendToEventBusTask(eventBus, logger));
            }
        }

        public void AddWorkspace(Guid workspaceId, IMigrator storage)
        {
            // Masking with int.MaxValue clears the sign bit, so the remainder falls in
            // 0.._cores-1. For example, a hash of 21 with 8 cores goes to task 5.
            var hash = workspaceId.GetHashCode() & int.MaxValue;
            var workTaskNumber = hash % _cores;
            if (workTaskNumber < 0)
            {
                workTaskNumber *= -1;
            }
            // The storage must implement IEventLog, or the cast throws InvalidCastException. If
            // the id is already registered on that task, the new storage is ignored.
            _workspaceOnTasks[workTaskNumber].Add((IEventLog)storage, workspaceId);
        }

        /// <summary>
        /// This must use the same formula as AddWorkspace; if only one changed, removals would look
        /// in the wrong task.
        /// </summary>
        public void DeleteWorkspace(Guid workspaceId)
        {
            var hash = workspaceId.GetHashCode() & int.MaxValue;
            var workTaskNumber = hash % _cores;
            if (workTaskNumber < 0)
            {
                workTaskNumber *= -1;
            }
            _workspaceOnTasks[workTaskNumber].Remove(workspaceId);
        }

        public void CreateSendToEventBusTasks(CancellationToken stoppingToken)
        {
            using var scope = _services.CreateScope();
            var workspaceStorage = scope.ServiceProvider.GetService<IWorkspaceStorage>();
            var dataStorageFactory = scope.ServiceProvider.GetService<IDataStorageFactory>();
            // Reads a one-time, untracked snapshot of the workspace table; workspaces created
            // later arrive only through AddWorkspace.
            var workspaces = workspaceStorage.Workspace.AsNoTracking().ToList();
            foreach (var workspace in workspaces)
            {
                var dataStorage = dataStorageFactory.GetDataStorageForWorkspace(workspace.Id);
                AddWorkspace(workspace.Id, dataStorage);
            }
            for (var i = 0; i < _cores; i++)
            {
                // A for loop shares one variable across iterations. The copy gives each lambda its
                // own index instead of the final value of i, which equals _cores and is out of
                // range.
                var index = i;
                // The started tasks are not kept; each loop stops when stoppingToken is cancelled.
                Task.Run(() =>
                {
                    _workspaceOnTasks[index].CreateSendToEventBusTaskAsync(stoppingToken);
                }, stoppingToken);
            }
        }
    }
}
