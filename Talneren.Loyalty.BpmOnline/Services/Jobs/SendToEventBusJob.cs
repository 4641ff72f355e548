/*
 * Scheduled job that forwards events stored in the event log to the event bus, deleting each one
 * only after it is published.
 */
using System;
using Common.Logging;
using Talneren.Common.Events;
using Talneren.Scheduler;
using Terrasoft.Core;

namespace Talneren.Loyalty.BpmOnline.Services.Jobs
{
  public class SendToEventBusJob : IJob
  {
    public void Execute(UserConnection userConnection)
    {
      try {
        var eventBus = Startup.ServiceProvider.GetInstance<IEventBus>();
        var eventLog = Startup.ServiceProvider.GetInstance<IEventLog>();
        // When the bus is disconnected, nothing happens and the stored events wait for a later
        // run.
        if (eventBus.IsConnected) {
          var events = eventLog.GetEvents();
          if (events.Count > 0) {
            foreach (var @event in events) {
              eventBus.Publish(@event.Type, @event.Body);
              // Deleting after publishing means that if Publish throws, the loop stops and that
              // event and the ones after it stay stored for a later run; if the delete fails, the
              // event is published again.
              eventLog.DeleteEvent(@event.Id);
            }
          }
        }
      }
      catch (Exception exception) {
        LogManager.GetLogger("Loyalty").Error("SendToEventBusJob error", exception);
      }
    }
  }
}
