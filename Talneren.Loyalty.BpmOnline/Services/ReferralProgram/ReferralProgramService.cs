/*
 * Records referral program start and stop as integration events without touching the database. The
 * event log is resolved from Startup.ServiceProvider when the instance is created.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.ReferralProgram;
using System;

namespace Talneren.Loyalty.BpmOnline.Services.ReferralProgram
{
    public class ReferralProgramService
    {
        private readonly IEventLog _eventBus = Startup.ServiceProvider.GetInstance<IEventLog>();

        public ReferralProgramService()
        {

        }
        public void StartReferralProgram(Guid refprogId)
        {
            var refProgramStartedEvent = new ReferralProgramStartedEvent { Id = refprogId };
            _eventBus.SaveEvent("ReferralProgramStarted", refProgramStartedEvent);
        }

        /// <summary>
        /// Stopping saves the same "ReferralProgramCompleted" event as the expiry job, but it does
        /// not change the program's status.
        /// </summary>
        public void StopReferralProgram(Guid refprogId)
        {
            var refProgramCompletedEvent = new ReferralProgramCompletedEvent { Id = refprogId };
            _eventBus.SaveEvent("ReferralProgramCompleted", refProgramCompletedEvent);
        }
    }
}
