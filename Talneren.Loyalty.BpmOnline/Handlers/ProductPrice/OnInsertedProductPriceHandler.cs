/*
 * Reacts to a newly inserted product price row by reading its price list id and asking the
 * update-price-list service whether an active promotion uses that list. Only if it does is the row
 * turned into a ProductPriceDto and passed with the list id to the send service.
 */
using Talneren.Loyalty.BpmOnline.Services.SendPriceListService;
using System;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.ProductPrice
{
    public class OnInsertedProductPriceHandler : IOnInsertedHandler
    {
        private readonly IUpdatePriceListService _updatePriceListService;
        private readonly ISendPriceListService _sendPriceListService;

        public OnInsertedProductPriceHandler(IUpdatePriceListService updatePriceListService, ISendPriceListService sendPriceListService)
        {
            _updatePriceListService = updatePriceListService;
            _sendPriceListService = sendPriceListService;
        }

        public void OnInserted(Entity entity)
        {
            var priceListId = GetPriceListId(entity);

            // Rows on price lists that no active promotion uses are ignored, and nothing is sent
            // for them.
            if (_updatePriceListService.IsPriceListUsedInPromotion(priceListId))
            {
                ProductPriceDto productPrice = GetProductPrice(entity);
                _sendPriceListService.SendChangedProductPrice(priceListId, productPrice);
            }
        }

        private Guid GetPriceListId(Entity entity)
        {
            // The value is read under the column's ColumnValueName rather than under the name
            // PriceList that was used to find the column.
            var columnName = entity.Schema.Columns.FindByName("PriceList").ColumnValueName;
            return entity.GetTypedColumnValue<Guid>(columnName);
        }

        private ProductPriceDto GetProductPrice(Entity entity)
        {
            var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            var priceColumnName = entity.Schema.Columns.FindByName("Price").ColumnValueName;
            var productIdColumnName = entity.Schema.Columns.FindByName("Product").ColumnValueName;

            // The Id, Price and Product values come from the inserted row; Price is read as a
            // double.
            return new ProductPriceDto()
            {
                Id = entity.GetTypedColumnValue<Guid>(idColumnName),
                Price = entity.GetTypedColumnValue<double>(priceColumnName),
                ProductId = entity.GetTypedColumnValue<Guid>(productIdColumnName)
            };
        }
    }
}
