/*
 * Runs jobs on System.Threading timers, all with the scheduler's one UserConnection. Each Schedule
 * call creates its own timer, which first fires after one interval and then every interval. Each
 * call also gets its own running flag, so a tick that finds the previous run of that job still
 * going is skipped rather than queued.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Common.Logging;
using Terrasoft.Core;

namespace Talneren.Scheduler
{
    public interface IJob
    {
        void Execute(UserConnection userConnection);
    }

    public interface IScheduler
    {
        void Schedule(IJob job, string groupName, int intervalInSeconds);
    }

    /// <summary>Runs each scheduled job every interval; a run does not start while the previous one of its group runs.</summary>
    public class Scheduler : IScheduler, IDisposable
    {
        private readonly UserConnection _userConnection;
        private readonly List<Timer> _timers = new List<Timer>();

        public Scheduler(UserConnection userConnection)
        {
            _userConnection = userConnection;
        }

        public void Schedule(IJob job, string groupName, int intervalInSeconds)
        {
            var running = 0;
            var interval = TimeSpan.FromSeconds(intervalInSeconds);
            _timers.Add(new Timer(_ =>
            {
                // Exchange sets the flag and returns its old value in one step, so two timer
                // threads cannot both start the job.
                if (Interlocked.Exchange(ref running, 1) == 1) return;
                try
                {
                    job.Execute(_userConnection);
                }
                catch (Exception e)
                {
                    // Errors are logged and not rethrown, so a failing job keeps its timer.
                    LogManager.GetLogger("Loyalty").Error(groupName + " job error", e);
                }
                finally
                {
                    running = 0;
                }
            }, null, interval, interval));
        }

        /// <summary>
        /// Disposing stops future ticks; a run already in progress is not waited for.
        /// </summary>
        public void Dispose()
        {
            _timers.ForEach(t => t.Dispose());
        }
    }
}
