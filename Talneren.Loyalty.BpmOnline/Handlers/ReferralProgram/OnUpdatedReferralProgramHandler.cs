/*
 * On update of a referral program record, builds a ReferralProgramUpdatedEvent from the entity's
 * current column values and saves it under ReferralProgramUpdated. Apart from the event type and
 * name, the mapping is the same as in the insert handler. Scalar fields come from the entity, and
 * both promotion lists are re-queried through ReferralHelper by primary key. The event therefore
 * carries the full promotion lists rather than a change set.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.ReferralProgram;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.ReferralProgram
{
    public class OnUpdatedReferralProgramHandler : IOnUpdatedHandler
	{
		private readonly IEventLog _eventBus;
		private readonly ReferralHelper _referralHelper;
		
		public OnUpdatedReferralProgramHandler(IEventLog eventBus)
		{
			_eventBus = eventBus;
			
			_referralHelper = Startup.ServiceProvider.GetInstance<ReferralHelper>();
		}

		public void OnUpdated(Entity entity)
		{
			var referralProgramNameVal = entity.Schema.Columns.FindByName("Name").ColumnValueName;
			var beginDateVal = entity.Schema.Columns.FindByName("BeginDate").ColumnValueName;
			var endDateVal = entity.Schema.Columns.FindByName("EndDate").ColumnValueName;
			var promoIdVal = entity.Schema.Columns.FindByName("ReferralPoolPromo").ColumnValueName;
			var statusIdVal = entity.Schema.Columns.FindByName("Status").ColumnValueName;

			var updatedEvent = new ReferralProgramUpdatedEvent
			{
				Id = entity.PrimaryColumnValue,
				Name = entity.GetTypedColumnValue<string>(referralProgramNameVal),
				BeginDate = entity.GetTypedColumnValue<System.DateTime>(beginDateVal),
				EndDate = entity.GetTypedColumnValue<System.DateTime>(endDateVal),
				ReferralPoolPromoId = entity.GetTypedColumnValue<System.Guid>(promoIdVal),
				StatusId = entity.GetTypedColumnValue<System.Guid>(statusIdVal),
				PromotionFrom = _referralHelper.GetRefProgPromotionDto(entity.PrimaryColumnValue, "PromotionFrom").ToArray(),
				PromotionTo = _referralHelper.GetRefProgPromotionDto(entity.PrimaryColumnValue, "PromotionTo").ToArray()
			};
			
			_eventBus.SaveEvent("ReferralProgramUpdated", updatedEvent);
		}
	}
}
