/*
 * Stops a promotion for a user. It checks the license and the user's CanStartPromotion operation
 * right, then loads the promo under the user's own rights and builds a PromoStoppedEvent. Only
 * while the event bus is connected does it save the event to the event log, set the promo status
 * to Stopped and post a feed message. Each refusal returns Success false with a PromoActionError,
 * and any exception returns Default with the exception text.
 */
using System;
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Services.Feed;
using Talneren.Loyalty.BpmOnline.Services.License;
using Talneren.Loyalty.IntegrationEvents.Promo;
using Terrasoft.Core;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public class StopPromoService : IStopPromoService
    {
        private readonly ILicenseService _licenseService;
        private readonly UserConnection _userConnection;
        private readonly IEventBus _eventBus;
        private readonly IEventLog _eventLog;
        private readonly IPromoFeedService _promoFeedService;


        public StopPromoService(ILicenseService licenseService, UserConnection userConnection, IEventBus eventBus,
            IEventLog eventLog, IPromoFeedService promoFeedService)
        {
            _licenseService = licenseService;
            _userConnection = userConnection;
            _eventBus = eventBus;
            _eventLog = eventLog;
            _promoFeedService = promoFeedService;
        }

        /// <summary>
        /// contactId is used only as the author of the feed message; userId is the one checked for
        /// rights.
        /// </summary>
        public PromoActionResult Stop(Guid promoId, Guid userId, Guid contactId)
        {
            try
            {
                if (!_licenseService.CheckLicense())
                {
                    return new PromoActionResult()
                    {
                        Success = false,
                        Error = PromoActionError.NotLicensed
                    };
                }

                // Stopping uses the same CanStartPromotion operation right as starting.
                if (!ExistsRights(userId))
                {
                    return new PromoActionResult()
                    {
                        Success = false,
                        Error = PromoActionError.NotRights
                    };
                }

                // The promo is loaded and the event built before the bus check, so a promo the
                // user cannot read ends in the catch with a Default error even when the bus is
                // down.
                var promo = LoadPromoEntity(promoId);
                var stoppedPromoEvent = CreateEvent(promo);

                // On failure the out error holds the reason; on success it is Default and is not
                // used.
                if (IsValidateEventSuccess(out PromoActionError error))
                {
                    // These steps run in order with no rollback: if the status save or the feed
                    // message throws, the saved event stays and the result is Default.
                    PublishEvent(stoppedPromoEvent);
                    UpdatePromoStatus(promo, Constants.PromoStatus.Stopped);
                    _promoFeedService.AddMessage("Акция остановлена", promoId, contactId);

                    return new PromoActionResult
                    {
                        Success = true
                    };
                }
                else
                {
                    return new PromoActionResult
                    {
                        Success = false,
                        Error = error
                    };
                }
            }
            catch (Exception e)
            {
                // e.ToString() carries the stack trace as well as the message into the result.
                return new PromoActionResult()
                {
                    Success = false,
                    Error = PromoActionError.Default,
                    Message = e.ToString()
                };
            }
        }

        /// <summary>
        /// Any exception from the rights check counts as having no right, so Stop reports NotRights
        /// rather than Default.
        /// </summary>
        private bool ExistsRights(Guid userId)
        {
            try
            {
                return _userConnection.DBSecurityEngine
                    .GetCanExecuteOperation("CanStartPromotion", userId);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The event is stored in the event log under the name PromoStopped and not sent on the bus
        /// here; the bus is only checked for a connection.
        /// </summary>
        private void PublishEvent(IntegrationEvent stoppedPromoEvent)
        {
            _eventLog.SaveEvent("PromoStopped", stoppedPromoEvent);
        }

        /// <summary>
        /// The only check is IsConnected on the event bus, and NotConnectionToEventBus is the only
        /// failure it reports.
        /// </summary>
        private bool IsValidateEventSuccess(out PromoActionError error)
        {
            if (!_eventBus.IsConnected)
            {
                error = PromoActionError.NotConnectionToEventBus;
                return false;
            }

            error = PromoActionError.Default;
            return true;
        }

        private void UpdatePromoStatus(Entity promo, Guid status)
        {
            // status is a Guid lookup value written into StatusId; Stop passes
            // Constants.PromoStatus.Stopped.
            promo.SetColumnValue("StatusId", status);
            promo.Save(false, true);
        }

        private Entity LoadPromoEntity(Guid promoId)
        {
            // UseAdminRights false makes the read obey the current user's record rights on
            // SmrPromotion.
            var esq = new EntitySchemaQuery(_userConnection.EntitySchemaManager.GetInstanceByName("SmrPromotion"))
            {
                UseAdminRights = false
            };

            esq.AddAllSchemaColumns();

            return esq.GetEntity(_userConnection, promoId);
        }

        /// <summary>
        /// The event holds only the promo's primary key.
        /// </summary>
        private PromoStoppedEvent CreateEvent(Entity promo)
        {
            return new PromoStoppedEvent()
            {
                PromoId = promo.PrimaryColumnValue
            };
        }
    }
}
