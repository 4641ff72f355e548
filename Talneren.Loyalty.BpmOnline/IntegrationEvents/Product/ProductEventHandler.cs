/*
 * Creates a Product row from a product-created event, but only when no product with the resolved
 * id exists yet. The id comes from RecordId, falling back to ProductId when RecordId is
 * Guid.Empty. The insert runs without a transaction, and the new entity is then passed to the
 * entity storage.
 */
using System;

using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Product;
using Talneren.Loyalty.BpmOnline.Services.EntityStorage;
using Talneren.Loyalty.BpmOnline.Services.CallEntityHandlersService;
using Talneren.Loyalty.BpmOnline.Services.HandlerUserConnection;

namespace Talneren.Loyalty.BpmOnline.IntegrationEvents.Product
{
    public class ProductEventHandler : IIntegrationEventHandler<ProductCreatedEvent>
    {
        private readonly UserConnection _userConnection;
        private readonly IEntityStorage _entityStorage;
        private readonly ICallEntityHandlersService _callEntityHandlersService;

        public ProductEventHandler(IEntityStorage entityStorage, ICallEntityHandlersService callEntityHandlersService, IHandlerUserConnection handlerUserConnection)
        {
            _userConnection = handlerUserConnection.UserConnection;
            _entityStorage = entityStorage;
            _callEntityHandlersService = callEntityHandlersService;
        }

        public void Handle(ProductCreatedEvent @event)
        {
            // Example: with RecordId empty and ProductId set, the product is checked and created
            // under ProductId.
            var productId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ProductId;
            if (IsProductNotExists(productId))
            {
                InsertProduct(@event);
            }
        }

        private bool IsProductNotExists(Guid productId)
        {
            var select = new Select(_userConnection)
                .Column(Func.Count("Id")).From("Product")
                .Where("Id").IsEqual(Column.Parameter(productId));
            // Zero matching rows means the product is missing; an existing product is left
            // unchanged, so a repeated event does nothing.
            return select.ExecuteScalar<int>() == 0;
        }

        private void InsertProduct(ProductCreatedEvent @event)
        {
            var productId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ProductId;
            var schema = _userConnection.EntitySchemaManager.GetInstanceByName("Product");
            var entity = schema.CreateEntity(_userConnection);
            entity.UseAdminRights = false;
            // Defaults are applied first, so the Id, Name and Code set below override them.
            entity.SetDefColumnValues();
            entity.SetColumnValue("Id", productId);
            entity.SetColumnValue("Name", @event.Name);
            entity.SetColumnValue("Code", @event.Code);
            // A null executor is passed because this insert has no surrounding transaction.
            _callEntityHandlersService.InsertEntity(entity, null);
            // Runs only after the insert, so the entity storage receives an entity that already
            // has its row.
            _entityStorage.Save(entity);
        }
    }
}
