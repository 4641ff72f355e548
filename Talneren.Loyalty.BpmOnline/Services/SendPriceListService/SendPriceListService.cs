/*
 * Publishes a price list's unsent ProductPrice rows as PriceListUpdated events and marks those
 * rows IsSent. SendPriceList reads every row with IsSent false, then SendChanged splits them into
 * chunks of up to 32000; each chunk's event and the IsSent updates for its rows, in batches of 320
 * ids, are committed in one transaction. When nothing is unsent, a PriceListUpdated event with an
 * empty price array is still saved. SendRemovedProductPrice only saves a ProductPriceDeleted
 * event. Both public methods log exceptions instead of rethrowing them.
 */
namespace Talneren.Loyalty.BpmOnline.Services.SendPriceListService
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Terrasoft.Core;
    using Terrasoft.Core.DB;

    using eventbus = Talneren.Common.Events;
    using handlers = Talneren.Loyalty.BpmOnline.Handlers;
    using integration = Talneren.Loyalty.IntegrationEvents.PriceList;
    using logging = global::Common.Logging;

    public class SendPriceListService : ISendPriceListService
    {
        #region Private fields
        private readonly UserConnection _userConnection;
        private readonly handlers.EventLog _eventLog;
        private readonly logging.ILog _logger;
        #endregion

        #region Constants
        /// <summary>
        /// Largest number of prices carried by one PriceListUpdated event and one transaction.
        /// </summary>
        private const int SendChunkSize = 32000;
        /// <summary>
        /// Number of ids per UPDATE ... IN statement, keeping each statement's parameter list
        /// bounded.
        /// </summary>
        private const int UpdateChunkSize = 320;
        #endregion

        #region Constructors
        public SendPriceListService(UserConnection userConnection, eventbus.IEventLog eventBus)
        {
            _userConnection = userConnection;
            // The cast throws InvalidCastException unless the injected event log is the concrete
            // Handlers.EventLog, which offers the SaveEvent overload taking a DBExecutor.
            _eventLog = (handlers.EventLog) eventBus;
            _logger = logging.LogManager.GetLogger("Loyalty");
        }
        #endregion

        #region Methods
        public void SendPriceList(Guid priceListId)
        {
            try
            {
                var prices = GetNotSentPrices(priceListId);
                if (prices.Count == 0)
                {
                    // Saved without a transaction, reporting the price list name with no changed
                    // prices.
                    _eventLog.SaveEvent("PriceListUpdated", new integration.PriceListUpdatedEvent {
                        RecordId = priceListId,
                        Name = GetPriceListName(priceListId),
                        ChangedPrices = new integration.ProductPriceDto[] { }
                    });
                }
                else
                {
                    SendChanged(prices, priceListId);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed; chunks committed before the failure stay
                // marked as sent.
                _logger.Error(ex);
            }
        }

        public void SendRemovedProductPrice(Guid priceListId, Guid productId)
        {
            try
            {
                // RecordId carries the product id, not the ProductPrice row id.
                _eventLog.SaveEvent("ProductPriceDeleted", new integration.ProductPriceDeletedEvent {
                    RecordId = productId,
                    ProductId = productId,
                    PriceListId = priceListId
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void SetProductPriceSent(Guid[] productPriceIds, bool value, DBExecutor dbExecutor)
        {
            // Sets IsSent for all given ProductPrice ids in one statement, inside the caller's
            // transaction through dbExecutor.
            new Update(_userConnection, "ProductPrice")
                .Set("IsSent", Column.Parameter(value))
                .Where("Id").In(Column.Parameters(productPriceIds))
                .Execute(dbExecutor);
        }

        private void SendChanged(List<ProductPriceDto> forChange, Guid priceListId)
        {
            if (forChange.Count > 0)
            {
                var priceListName = GetPriceListName(priceListId);
                var productPriceIds = new List<Guid>(UpdateChunkSize);
                // Example: 70000 unsent prices give chunks starting at 0, 32000 and 64000, holding
                // 32000, 32000 and 6000 prices.
                for (var j = 0; j < forChange.Count; j += SendChunkSize)
                {
                    var chunk = Math.Min(SendChunkSize, forChange.Count - j);
                    var chunkList = forChange.GetRange(j, chunk);
                    // The event and the IsSent flags for the same chunk commit together, so a row
                    // is marked sent only along with the event that carries it.
                    using (var dbExecutor = _userConnection.EnsureDBConnection())
                    {
                        dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);
                        _eventLog.SaveEvent("PriceListUpdated", new integration.PriceListUpdatedEvent {
                            RecordId = priceListId,
                            Name = priceListName,
                            ChangedPrices = chunkList.GetInternalArray()
                        }, dbExecutor);
                        // A 6000-price chunk gives 18 updates of 320 ids and a last one of 240.
                        for (var i = 0; i < chunk; i += UpdateChunkSize)
                        {
                            var chunkSize = Math.Min(UpdateChunkSize, chunk - i);
                            // The id buffer is reused across batches, so it is cleared before
                            // refilling.
                            productPriceIds.Clear();
                            for (var e = 0; e < chunkSize; e++)
                            {
                                var value = chunkList[i + e];
                                productPriceIds.Add(value.Id);
                            }
                            SetProductPriceSent(productPriceIds.GetInternalArray(), true, dbExecutor);
                        }
                        dbExecutor.CommitTransaction();
                    }
                }
            }
        }

        private int GetNotSentCount(Guid priceListId)
        {
            var select = new Select(_userConnection).From("ProductPrice").Column(Func.Count("Id"))
                .Where("PriceListId").IsEqual(Column.Parameter(priceListId))
                .And("IsSent").IsEqual(Column.Const(false));
            HintsHelper.SpecifyNoLockHints(select, true);
            return select.ExecuteScalar<int>();
        }

        private List<ProductPriceDto> GetNotSentPrices(Guid priceListId)
        {
            // The count presizes the result list and skips the row query when it is zero.
            var count = GetNotSentCount(priceListId);
            var result = new List<ProductPriceDto>(count);

            if (count > 0)
            {
                var select = new Select(_userConnection).From("ProductPrice")
                    .Column("Id").Column("ProductId").Column("Price")
                    .Where("PriceListId").IsEqual(Column.Parameter(priceListId))
                    .And("IsSent").IsEqual(Column.Const(false));
                HintsHelper.SpecifyNoLockHints(select, true);
                using (var dbExecutor = _userConnection.EnsureDBConnection())
                using (var reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        result.Add(new ProductPriceDto {
                            Id = reader.GetGuid(0),
                            ProductId = reader.GetGuid(1),
                            Price = Convert.ToDouble(reader.GetValue(2))
                        });
                    }
                }
            }

            return result;
        }

        private string GetPriceListName(Guid priceListId)
        {
            var select = new Select(_userConnection).From("Pricelist").Column("Name")
                .Where("Id").IsEqual(Column.Parameter(priceListId));
            HintsHelper.SpecifyNoLockHints(select, true);
            return select.ExecuteScalar<string>();
        }
        #endregion
    }
}
