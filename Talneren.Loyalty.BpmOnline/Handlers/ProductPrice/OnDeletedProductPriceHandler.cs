/*
 * When a product price record is deleted, reads its price list and product Guids and passes them
 * to SendRemovedProductPrice on the price list service. Unlike the other handlers, it writes
 * nothing to the event log itself.
 */
using System;
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Services.SendPriceListService;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.ProductPrice
{
    public class OnDeletedProductPriceHandler : IOnDeletedHandler
    {
        private readonly ISendPriceListService _sendPriceListService;

        public OnDeletedProductPriceHandler(ISendPriceListService sendPriceListService)
        {
            _sendPriceListService = sendPriceListService;
        }

        public void OnDeleted(Entity entity)
        {
            var priceListId = GetPriceListId(entity);
            var productId = GetProductId(entity);
            _sendPriceListService.SendRemovedProductPrice(priceListId, productId);
        }

        /// <summary>
        /// Both getters read the lookup through the schema column's value name, so they return the
        /// referenced record's Guid rather than display text.
        /// </summary>
        private Guid GetPriceListId(Entity entity)
        {
            var priceListColumnName = entity.Schema.Columns.FindByName("PriceList").ColumnValueName;
            return entity.GetTypedColumnValue<Guid>(priceListColumnName);
        }

        private Guid GetProductId(Entity entity)
        {
            var productColumnName = entity.Schema.Columns.FindByName("Product").ColumnValueName;
            return entity.GetTypedColumnValue<Guid>(productColumnName);
        }
    }
}
