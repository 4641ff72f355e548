/*
 * Reacts to an update of a product price row by first calling SetProductPriceSent with false for
 * the row's id. If the row's price list is used by an active promotion, it then sends the row's
 * current id, price and product to the send service. The reset runs on every update, so rows on
 * lists that no promotion uses still get it.
 */
using Talneren.Loyalty.BpmOnline.Services.SendPriceListService;
using System;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.ProductPrice
{
    public class OnUpdatedProductPriceHandler : IOnUpdatedHandler
    {
        private readonly IUpdatePriceListService _updatePriceListService;
        private readonly ISendPriceListService _sendPriceListService;

        public OnUpdatedProductPriceHandler(IUpdatePriceListService updatePriceListService, ISendPriceListService sendPriceListService)
        {
            _updatePriceListService = updatePriceListService;
            _sendPriceListService = sendPriceListService;
        }

        public void OnUpdated(Entity entity)
        {
            var productPriceId = GetProductPriceId(entity);
            // The reset comes before the promotion check on purpose, so it still happens when the
            // price is not sent afterwards.
            _sendPriceListService.SetProductPriceSent(productPriceId, false);

            var priceListId = GetPriceListId(entity);

            // The same check as the insert handler uses, so inserted and updated prices are
            // treated alike.
            if (_updatePriceListService.IsPriceListUsedInPromotion(priceListId))
            {
                ProductPriceDto productPrice = GetProductPrice(entity);
                _sendPriceListService.SendChangedProductPrice(priceListId, productPrice);
            }
        }

        private Guid GetProductPriceId(Entity entity)
        {
            // This reads the same Id column that GetProductPrice reads, so the reset does not
            // depend on building the whole DTO.
            var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            return entity.GetTypedColumnValue<Guid>(idColumnName);
        }

        private Guid GetPriceListId(Entity entity)
        {
            var columnName = entity.Schema.Columns.FindByName("PriceList").ColumnValueName;
            return entity.GetTypedColumnValue<Guid>(columnName);
        }

        private ProductPriceDto GetProductPrice(Entity entity)
        {
            var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            var priceColumnName = entity.Schema.Columns.FindByName("Price").ColumnValueName;
            var productIdColumnName = entity.Schema.Columns.FindByName("Product").ColumnValueName;

            return new ProductPriceDto()
            {
                Id = entity.GetTypedColumnValue<Guid>(idColumnName),
                Price = entity.GetTypedColumnValue<double>(priceColumnName),
                ProductId = entity.GetTypedColumnValue<Guid>(productIdColumnName)
            };
        }
    }
}
