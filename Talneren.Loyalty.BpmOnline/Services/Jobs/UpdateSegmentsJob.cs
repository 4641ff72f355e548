/*
 * Scheduled job that asks the segment service to update segments; exceptions are not caught here
 * and pass to the scheduler.
 */
using Talneren.Loyalty.BpmOnline.Services.UpdateSegmentService;
using Talneren.Scheduler;
using Terrasoft.Core;

namespace Talneren.Loyalty.BpmOnline.Services.Jobs
{
  public class UpdateSegmentsJob : IJob
  {
    public void Execute(UserConnection userConnection)
    {
      var service = Startup.ServiceProvider.GetInstance<IUpdateSegmentService>();
      service.UpdateSegments();
    }
  }
}
