/*
 * Publishes a ReferralProgramDeleted event that carries only the deleted record's primary key as
 * Id. Nothing else is read from the entity, so consumers can identify the removed program by that
 * Id alone.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.ReferralProgram;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.ReferralProgram
{
    public class OnDeletedReferralProgramHandler : IOnDeletedHandler
    {
        private readonly IEventLog _eventBus;
		
		public OnDeletedReferralProgramHandler(IEventLog eventBus)
		{
			_eventBus = eventBus;
		}
		
		public void OnDeleted(Entity entity)
		{
			var integrationEvent = new ReferralProgramDeletedEvent
			{
				Id = entity.PrimaryColumnValue
			};
			
			_eventBus.SaveEvent("ReferralProgramDeleted", integrationEvent);
		}
    }
}
