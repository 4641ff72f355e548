/*
 * When a promotion row is inserted, re-reads the referral program it points to and republishes
 * that whole program as a ReferralProgramUpdated event. The Promo column value serves as the
 * program Id in three places: for GetReferralProgram, for both promotion-list queries, and as the
 * event Id. The result therefore has the same shape as the event that
 * OnUpdatedReferralProgramHandler sends for that program.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.ReferralProgram;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.ReferralProgram
{
    public class OnInsertedReferralPromotionHandler : IOnInsertedHandler
	{
		private readonly IEventLog _eventBus;
		private readonly ReferralHelper _referralHelper;
		
		public OnInsertedReferralPromotionHandler(IEventLog eventBus)
		{
			_eventBus = eventBus;
			
			_referralHelper = Startup.ServiceProvider.GetInstance<ReferralHelper>();
		}

		public void OnInserted(Entity entity)
		{
			var promoIdVal = entity.Schema.Columns.FindByName("Promo").ColumnValueName;
			var promoId = entity.GetTypedColumnValue<System.Guid>(promoIdVal);

			var refProgram = _referralHelper.GetReferralProgram(promoId);

			var updatedEvent = new ReferralProgramUpdatedEvent
			{
				Id = promoId,
				Name = refProgram.Name,
				BeginDate = refProgram.BeginDate,
				EndDate = refProgram.EndDate,
				ReferralPoolPromoId = refProgram.ReferralPoolPromoId,
				StatusId = refProgram.StatusId,
				PromotionFrom = _referralHelper.GetRefProgPromotionDto(promoId, "PromotionFrom").ToArray(),
				PromotionTo = _referralHelper.GetRefProgPromotionDto(promoId, "PromotionTo").ToArray()
			};
			
			_eventBus.SaveEvent("ReferralProgramUpdated", updatedEvent);
		}
	}
}
