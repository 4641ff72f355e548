/*
 * Closes promotions whose finish date is more than 60 days in the past and which are not yet
 * marked Completed. The promotions are loaded as entities. Each one that is not already Stopped
 * first gets a "PromoStopped" event written to the event log, and then every loaded promotion has
 * its status set to Completed and saved. Any exception ends the run and is turned into a failed
 * PromoActionResult. Promotions saved before the failure stay Completed.
 */
using Talneren.Common.Events;
using System;
using Terrasoft.Core;
using Terrasoft.Core.Entities;
using Terrasoft.Common;
using Talneren.Loyalty.IntegrationEvents.Promo;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public class CompletePromoService : ICompletePromoService
    {
        private readonly UserConnection _userConnection;
        private readonly IEventLog _eventLog;

        public CompletePromoService(UserConnection userConnection, IEventLog eventLog)
        {
            _userConnection = userConnection;
            _eventLog = eventLog;
        }

        public PromoActionResult CompleteExpired()
        {
            PromoActionResult result;
            try
            {
                var promos = LoadExpiredPromos();
                // The value column of the Status lookup is resolved once from the loaded schema
                // and is reused for both the read and the write in the loop.
                var statusColumnValueName = promos.Schema.Columns.FindByName("Status").ColumnValueName;
                foreach (var promo in promos)
                {
                    // A promotion already Stopped has presumably announced its stop, so only other
                    // statuses raise an event. For example, a Launched promo that finished 70 days
                    // ago gets an event and then Completed, while a Stopped one only gets
                    // Completed.
                    if (promo.GetTypedColumnValue<Guid>(statusColumnValueName) != Constants.PromoStatus.Stopped)
                    {
                        var stopEvent = CreateStopEvent(promo);
                        PublishStopEvent(stopEvent);
                    }
                    promo.SetColumnValue(statusColumnValueName, Constants.PromoStatus.Completed);
                    // Each promotion is saved on its own inside the loop, so a failure partway
                    // through leaves earlier ones already saved.
                    promo.Save(false, true);
                }

                result = new PromoActionResult
                {
                    Success = true
                };
            }
            catch (Exception ex)
            {
                result = new PromoActionResult
                {
                    Success = false,
                    Error = PromoActionError.Default,
                    Message = ex.ToString()
                };
            }

            return result;
        }

        private EntityCollection LoadExpiredPromos()
        {
            var promoSchema = _userConnection.EntitySchemaManager.GetInstanceByName("SmrPromotion");

            var promoSelQuery = new EntitySchemaQuery(promoSchema){ UseAdminRights = false };
            promoSelQuery.AddAllSchemaColumns(false);

            // The cutoff is taken in UTC, 60 days before now. For example, a FinishDate 59 days
            // ago is not selected yet.
            DateTime finishedBefore = DateTime.UtcNow.AddDays(-60);

            promoSelQuery.Filters.LogicalOperation = Terrasoft.Common.LogicalOperationStrict.And;
            promoSelQuery.Filters.Add(promoSelQuery.CreateFilterWithParameters(Terrasoft.Core.Entities.FilterComparisonType.Less, "FinishDate", finishedBefore));
            // Both filters are joined with And, so the query returns only rows past the cutoff
            // that are also not yet Completed.
            promoSelQuery.Filters.Add(promoSelQuery.CreateFilterWithParameters(Terrasoft.Core.Entities.FilterComparisonType.NotEqual, "Status", Constants.PromoStatus.Completed));

            return promoSelQuery.GetEntityCollection(_userConnection);
        }

        private PromoStoppedEvent CreateStopEvent(Entity promo)
        {
            var newPromoStoppedEvent = new PromoStoppedEvent
            {
                PromoId = promo.PrimaryColumnValue
            };

            return newPromoStoppedEvent;
        }

        private void PublishStopEvent(IntegrationEvent stoppedPromoEvent)
        {
            _eventLog.SaveEvent("PromoStopped", stoppedPromoEvent);
        }
    }
}
