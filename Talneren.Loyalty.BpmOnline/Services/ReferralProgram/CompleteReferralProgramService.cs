/*
 * Finds referral programs whose EndDate has passed and whose status is not Completed, then closes
 * each one. For each program it sets StatusId to Completed with a direct SQL update and then saves
 * a "ReferralProgramCompleted" event to the event log. Any exception stops the loop and is
 * returned as a failed ReferralProgramActionResult carrying the exception text. Programs handled
 * before the failure stay Completed and keep their events.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.Achievements;
using Talneren.Loyalty.IntegrationEvents.ReferralProgram;
using System;
using System.Collections.Generic;
using System.Data;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;
using Terrasoft.Common;

namespace Talneren.Loyalty.BpmOnline.Services.ReferralProgram
{
    public class CompleteReferralProgramService : ICompleteReferralProgramService
    {
        private readonly UserConnection _userConnection;
        private readonly IEventLog _eventBus;

        public CompleteReferralProgramService(UserConnection userConnection, IEventLog eventBus)
        {
            _userConnection = userConnection;
            _eventBus = eventBus;
        }

        public ReferralProgramActionResult CompleteExpired()
        {
            ReferralProgramActionResult result;
            try
            {
                var expiredPromos = LoadExpiredPromos();
                foreach (Guid rProgId in expiredPromos)
                {
                    var refProgramCompletedEvent = new ReferralProgramCompletedEvent { Id = rProgId };
                    // The status update runs before the event is saved, so a failed update leaves
                    // that program without an event.
                    CompleteReferralProgram(rProgId);
                    _eventBus.SaveEvent("ReferralProgramCompleted", refProgramCompletedEvent);
                }

                result = new ReferralProgramActionResult
                {
                    Success = true
                };
            }
            catch (Exception ex)
            {
                result = new ReferralProgramActionResult
                {
                    Success = false,
                    Error = ReferralProgramActionError.Default,
                    Message = ex.ToString()
                };
            }

            return result;
        }

        /// <summary>
        /// Returns referral program ids, not promotion ids, taken from SmrReferralProgram. The
        /// status check uses the promo status constant Completed, which is also what
        /// CompleteReferralProgram writes.
        /// </summary>
        private List<Guid> LoadExpiredPromos()
        {
            // "Now" is taken once in UTC, so every row is compared against the same instant.
            DateTime currDate = DateTime.UtcNow;
            var promoIds = new List<Guid>();

            var refProgSelect = new Select(_userConnection).Column("Id").From("SmrReferralProgram")
                .Where("StatusId").IsNotEqual(Column.Parameter(Constants.PromoStatus.Completed))
                .And("EndDate").IsLess(Column.Parameter(currDate)) as Select;

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader reader = refProgSelect.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        promoIds.Add(reader.GetColumnValue<Guid>("Id"));
                    }
                }
            }

            return promoIds;
        }

        /// <summary>
        /// Updates only StatusId, and only for the single row with the given id.
        /// </summary>
        private void CompleteReferralProgram(Guid referralProgramId)
        {
            var update = new Update(_userConnection, "SmrReferralProgram").Set("StatusId", Column.Parameter(Constants.PromoStatus.Completed)).Where("Id")
           .IsEqual(Column.Parameter(referralProgramId));
            update.Execute();
        }
    }
}
