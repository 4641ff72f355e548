/*
 * Starts a promotion in two phases. Launch checks licensing, the event-bus connection and the
 * user's CanStartPromotion right, marks the promo Launching, posts a feed message, and returns
 * while a background task finishes the work. That task gathers the promo's contact and shop
 * segments and its benefits, then refreshes the product segments and price lists those benefits
 * refer to. It then builds a PromoLaunchedEvent from the loaded promo record, saves it to the
 * event log, and finally marks the promo Launched. Failures before the task starts come back in
 * PromoActionResult; failures inside the task are only logged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using Newtonsoft.Json;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Services.Feed;
using Talneren.Loyalty.BpmOnline.Services.License;
using Talneren.Loyalty.BpmOnline.Services.SendPriceListService;
using Talneren.Loyalty.BpmOnline.Services.UpdateSegmentService;
using Talneren.Loyalty.IntegrationEvents.Promo;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public class LaunchPromoService : ILaunchPromoService
    {
        private readonly UserConnection _userConnection;
        private readonly IEventBus _eventBus;
        private readonly IEventLog _eventLog;
        private readonly IPromoFeedService _promoFeedService;
        private readonly IPromoBenefitStorage _promoBenefitStorage;
        private readonly IUpdatePromoSegmentService _updatePromoSegmentService;
        private readonly IPromoSegmentStorage _promoSegmentStorage;
        private readonly ISendPriceListService _sendPriceListService;
        private readonly ILicenseService _licenseService;
        private readonly ILog _logger;

        public LaunchPromoService(UserConnection userConnection,
            IEventBus eventBus,
            IPromoBenefitStorage promoBenefitStorage,
            IUpdatePromoSegmentService updatePromoSegmentService,
            IPromoSegmentStorage promoSegmentStorage,
            ISendPriceListService sendPriceListService,
            ILicenseService licenseService,
            IEventLog eventLog,
            IPromoFeedService promoFeedService)
        {
            _userConnection = userConnection;
            _eventBus = eventBus;
            _promoBenefitStorage = promoBenefitStorage;
            _updatePromoSegmentService = updatePromoSegmentService;
            _promoSegmentStorage = promoSegmentStorage;
            _sendPriceListService = sendPriceListService;
            _licenseService = licenseService;
            _eventLog = eventLog;
            _promoFeedService = promoFeedService;
            // Errors from the background launch go only to the "Loyalty" logger, because no caller
            // waits on that task.
            _logger = LogManager.GetLogger("Loyalty");
        }

        /// <summary>
        /// The checks run in a fixed order and the first one that fails decides the error, so an
        /// unlicensed install reports NotLicensed even when the bus is also down. userId serves
        /// only the rights check and contactId only the feed message.
        /// </summary>
        public PromoActionResult Launch(Guid promoId, Guid userId, Guid contactId)
        {
            try
            {
                if (!_licenseService.CheckLicense())
                {
                    return new PromoActionResult
                    {
                        Success = false,
                        Error = PromoActionError.NotLicensed
                    };
                }

                if (!IsEventBusConnected())
                {
                    return new PromoActionResult
                    {
                        Success = false,
                        Error = PromoActionError.NotConnectionToEventBus
                    };
                }

                if (!ExistsRights(userId))
                {
                    return new PromoActionResult
                    {
                        Success = false,
                        Error = PromoActionError.NotRights
                    };
                }

                // The status and feed message are written synchronously, so the caller sees
                // Launching even though the rest of the launch runs later.
                UpdatePromoStatus(promoId, Constants.PromoStatus.Launching);
                _promoFeedService.AddMessage("Произведён запуск акции", promoId, contactId);

                // Launch returns success as soon as this task is queued, so Success only means the
                // launch was started; if any step inside throws, the promo stays in Launching and
                // the exception is only logged.
                Task.Run(() =>
                {
                    try
                    {
                        // Segment ids are read from the two link tables by name, and these same
                        // arrays go into the event, so the event lists exactly the segments that
                        // were refreshed.
                        var contactSegmentIds = _promoSegmentStorage.GetSegmentIdsInPromos(
                            "SmrContactSegmentInPromo", new []{promoId});
                        var shopSegmentIds = _promoSegmentStorage.GetSegmentIdsInPromos(
                            "SmrShopSegmentInPromo", new []{promoId});

                        // Benefits arrive in converted form; rows that failed conversion are
                        // already dropped by the storage and contribute no segments or price
                        // lists.
                        var benefits = _promoBenefitStorage.GetBenefits(new[] { promoId });
                        var productSegments = BenefitSegmentService.GetSegments(benefits);
                        _updatePromoSegmentService.UpdatePromoSegments(contactSegmentIds,
                            shopSegmentIds, productSegments);

                        // Price lists are sent one by one, so one failing send stops the remaining
                        // sends, the event and the final status change.
                        var priceListIds = BenefitPriceListService.GetPriceListIds(benefits);
                        UpdatePriceLists(priceListIds);

                        // The promo record is loaded only after segments and price lists are
                        // updated, so the event reflects the promo as it is at this point.
                        var promoEntity = LoadPromoEntity(promoId);
                        var activatedPromoEvent = CreateEvent(promoEntity, contactSegmentIds, shopSegmentIds, benefits);
                        PublishEvent(activatedPromoEvent);
                        // Launched is set only after the event has been saved, so this status
                        // implies the event was recorded.
                        UpdatePromoStatus(promoId, Constants.PromoStatus.Launched);
                    }
                    catch (Exception exception)
                    {
                        _logger.Error(exception);
                    }
                });

                return new PromoActionResult{Success = true};
            }
            catch (Exception e)
            {
                // Any exception from the checks or the synchronous writes becomes a Default error
                // carrying the full exception text; if the feed message is what failed, the status
                // has already been set to Launching.
                return new PromoActionResult
                {
                    Success = false,
                    Error = PromoActionError.Default,
                    Message = e.ToString()
                };
            }
        }

        /// <summary>
        /// Any exception from the security engine counts as a missing right, so it surfaces as
        /// NotRights rather than Default.
        /// </summary>
        private bool ExistsRights(Guid userId)
        {
            try
            {
                return _userConnection.DBSecurityEngine.GetCanExecuteOperation("CanStartPromotion", userId);
            }
            catch
            {
                return false;
            }
        }

        private void PublishEvent(IntegrationEvent activatedPromoEvent)
        {
            // Only records the event in the event log under the "PromoLaunched" name; this method
            // does not deliver it anywhere further.
            _eventLog.SaveEvent("PromoLaunched", activatedPromoEvent);
        }

        private bool IsEventBusConnected()
        {
            // The bus state is read once, at call time; a connection lost afterwards is not seen
            // by the background task.
            return _eventBus.IsConnected;
        }

        private void UpdatePromoStatus(Guid promoId, Guid status)
        {
            // Plain update by Id with no rights check; an unknown promoId simply matches no rows.
            new Update(_userConnection, "SmrPromotion")
                .Set("StatusId", Column.Const(status))
                .Where("Id").IsEqual(Column.Const(promoId))
                .Execute();
        }

        /// <summary>
        /// Sends run sequentially and stop at the first exception.
        /// </summary>
        private void UpdatePriceLists(IList<Guid> priceListIds)
        {
            foreach (Guid priceListId in priceListIds)
            {
                this._sendPriceListService.SendPriceList(priceListId);
            }
        }


        /// <summary>
        /// UseAdminRights is false, so the query applies the current user's access rights to the
        /// promo record; all columns are loaded because CreateEvent reads many of them.
        /// </summary>
        private Entity LoadPromoEntity(Guid promoId)
        {
            var schema = _userConnection.EntitySchemaManager.GetInstanceByName("SmrPromotion");
            var esq = new EntitySchemaQuery(schema)
            {
                UseAdminRights = false
            };
            esq.AddAllSchemaColumns();
            return esq.GetEntity(_userConnection, promoId);
        }

        private PromoLaunchedEvent CreateEvent(Entity promo, Guid[] contactSegmentIds, Guid[] shopSegmentIds,
            PurchaseBenefitDto[] benefits)
        {
            // Group is a lookup, and ColumnValueName gives the name of the column that holds its
            // Id, which is what the typed read needs.
            var groupName = promo.Schema.Columns.FindByName("Group").ColumnValueName;
            // Both dates are cut to midnight and the finish date moves to the start of the next
            // day, so a promo ending on day N at 15:30 is sent with a bound of midnight on day
            // N+1; times of day and week days travel in their own fields.
            var eventData = new PromoLaunchedEvent
                {
                    PromoId = promo.PrimaryColumnValue,
                    PromoGroupId = promo.GetTypedColumnValue<Guid>(groupName),
                    Name = promo.GetTypedColumnValue<string>("Name"),
                    Description = promo.GetTypedColumnValue<string>("Description"),
                    Priority = promo.GetTypedColumnValue<int>("Priority"),
                    ValidityPeriod = new PromoValidityPeriodDto
                    {
                        StartDate = promo.GetTypedColumnValue<DateTime>("StartDate").Date,
                        FinishDate = promo.GetTypedColumnValue<DateTime>("FinishDate").Date.AddDays(1), // указывается включительно
                        StartTime = promo.GetTypedColumnValue<TimeSpan>("StartTime"),
                        FinishTime = promo.GetTypedColumnValue<TimeSpan>("FinishTime"),
                        DayOfWeeks = GetDaysOfWeek(promo)
                    },
                    ContactSegments = contactSegmentIds,
                    ShopSegments = shopSegmentIds,
                    Shops = GetShops(promo.PrimaryColumnValue),
                    Benefits = benefits,
                    PromoCodePools = GetPromoCodePools(promo.PrimaryColumnValue),
                    PaymentForms = GetPaymentForms(promo),
                    DeliveryMethods = GetDeliveryMethods(promo)
                };
            return eventData;
        }

        /// <summary>
        /// Reads only link rows whose ShopId is set; there is no Distinct, so a shop linked twice
        /// appears twice.
        /// </summary>
        private Guid[] GetShops(Guid promoId)
        {
            var shops = new List<Guid>();
            var select = new Select(_userConnection)
                    .From("SmrShopSegmentInPromo")
                    .Column("ShopId")
                    .Where("PromoId").IsEqual(Column.Parameter(promoId))
                    .And("ShopId").Not().IsNull() as Select;
            // No-lock hints keep this read from waiting on row locks held by other transactions.
            HintsHelper.SpecifyNoLockHints(select, true);

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        shops.Add(reader.GetGuid(0));
                    }
                }
            }
            return shops.ToArray();
        }

        /// <summary>
        /// Unlike GetShops, this query selects distinct pool ids, so each pool appears once even
        /// when it is linked repeatedly.
        /// </summary>
        private Guid[] GetPromoCodePools(Guid promoId)
        {
            var pools = new List<Guid>();
            var select = new Select(_userConnection)
                .From("SmrPromocodePoolInPromo")
                .Column("PoolId")
                .Distinct()
                .Where("PromoId").IsEqual(Column.Parameter(promoId)) as Select;
            HintsHelper.SpecifyNoLockHints(select, true);

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        pools.Add(reader.GetGuid(0));
                    }
                }
            }
            return pools.ToArray();
        }

        /// <summary>
        /// PaymentForms is a JSON text column. When deserialization yields null the result is an
        /// empty list, while malformed JSON throws and aborts the background launch.
        /// </summary>
        private IList<PaymentForm> GetPaymentForms(Entity promo)
        {
            var paymentFormsString = promo.GetTypedColumnValue<string>("PaymentForms");
            var paymentForms = JsonConvert.DeserializeObject<List<PaymentForm>>(paymentFormsString) ?? new List<PaymentForm>();
            return paymentForms;
        }

        /// <summary>
        /// Same JSON handling as GetPaymentForms, applied to the DeliveryMethods column.
        /// </summary>
        private IList<DeliveryMethod> GetDeliveryMethods(Entity promo)
        {
            var deliveryMethodsString = promo.GetTypedColumnValue<string>("DeliveryMethods");
            var deliveryMethods = JsonConvert.DeserializeObject<List<DeliveryMethod>>(deliveryMethodsString) ?? new List<DeliveryMethod>();
            return deliveryMethods;
        }

        /// <summary>
        /// Seven boolean columns become an array ordered Monday to Sunday; for example, only Monday
        /// and Friday set gives [Monday, Friday], and no flags set gives an empty array.
        /// </summary>
        private DayOfWeek[] GetDaysOfWeek(Entity promo)
        {
            var monday = promo.GetTypedColumnValue<bool>("Monday");
            var tuesday = promo.GetTypedColumnValue<bool>("Tuesday");
            var wednesday = promo.GetTypedColumnValue<bool>("Wednesday");
            var thursday = promo.GetTypedColumnValue<bool>("Thursday");
            var friday = promo.GetTypedColumnValue<bool>("Friday");
            var saturday = promo.GetTypedColumnValue<bool>("Saturday");
            var sunday = promo.GetTypedColumnValue<bool>("Sunday");

            List<DayOfWeek> daysOfWeek = new List<DayOfWeek>(7);
            if (monday)
            {
                daysOfWeek.Add(DayOfWeek.Monday);
            }

            if (tuesday)
            {
                daysOfWeek.Add(DayOfWeek.Tuesday);
            }

            if (wednesday)
            {
                daysOfWeek.Add(DayOfWeek.Wednesday);
            }

            if (thursday)
            {
                daysOfWeek.Add(DayOfWeek.Thursday);
            }

            if (friday)
            {
                daysOfWeek.Add(DayOfWeek.Friday);
            }

            if (saturday)
            {
                daysOfWeek.Add(DayOfWeek.Saturday);
            }

            if (sunday)
            {
                daysOfWeek.Add(DayOfWeek.Sunday);
            }

            return daysOfWeek.ToArray();
        }
    }

    /// <summary>
    /// Launch returns this result. Message is filled only when an exception was caught, and on
    /// success Error keeps its default value.
    /// </summary>
    public class PromoActionResult
    {
        public bool Success { get; set; }
        public PromoActionError Error { get; set; }
        public string Message { get; set; }
    }
}
