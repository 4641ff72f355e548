using System;
using System.Data;

using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.BpmOnline.Services.Subscription;
using Talneren.Loyalty.BpmOnline.Services.CallEntityHandlersService;
using Talneren.Loyalty.BpmOnline.Services.HandlerUserConnection;

namespace Talneren.Loyalty.BpmOnline.IntegrationEvents.Contact
{
    /// <summary>
    /// Stores site tracking events in SiteEvent under the event's RecordId. Unlike the contact
    /// handlers, it has no fallback id, and a repeated RecordId is skipped.
    /// </summary>
    public class TrackContactEventHandler : IIntegrationEventHandler<TrackContactEvent>
    {
        private readonly UserConnection _userConnection;
        private readonly ICallEntityHandlersService _callEntityHandlersService;

        public TrackContactEventHandler(ICallEntityHandlersService callEntityHandlersService, IHandlerUserConnection handlerUserConnection)
        {
            _userConnection = handlerUserConnection.UserConnection;
            _callEntityHandlersService = callEntityHandlersService;
        }

        public void Handle(TrackContactEvent @event)
        {
            if (IsEventNotExists(@event.RecordId))
            {
                InsertEvent(@event);
            }
        }

        private bool IsEventNotExists(Guid recordId)
        {
            var select = new Select(_userConnection)
                .Column(Func.Count("Id")).From("SiteEvent")
                .Where("Id").IsEqual(Column.Parameter(recordId));
            return select.ExecuteScalar<int>() == 0;
        }

        private void InsertEvent(TrackContactEvent @event)
        {
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);
                try
                {
                    // An unknown event type is created inside the same transaction, so a failed
                    // event insert also rolls back the new type. The type check itself runs
                    // outside dbExecutor.
                    if (IsEventTypeNotExists(@event.Type.Id))
                    {
                        InsertEventType(@event.Type, dbExecutor);
                    }
                    var schema = _userConnection.EntitySchemaManager.GetInstanceByName("SiteEvent");
                    var entity = schema.CreateEntity(_userConnection);
                    entity.UseAdminRights = false;
                    entity.SetDefColumnValues();
                    entity.SetColumnValue("Id", @event.RecordId);
                    entity.SetColumnValue("SiteEventTypeId", @event.Type.Id);
                    entity.SetColumnValue("EventDate", @event.DateTime);
                    entity.SetColumnValue("ContactId", @event.ContactId);
                    // Data and ShopId are written only when present; otherwise the column defaults
                    // stay.
                    if (@event.Data != null)
                    {
                        entity.SetColumnValue("SmrData", @event.Data);
                    }
                    if(@event.ShopId != null)
                        entity.SetColumnValue("SmrShopId", @event.ShopId.Value);
                    _callEntityHandlersService.InsertEntity(entity, dbExecutor);
                    dbExecutor.CommitTransaction();
                    // Handlers run only after the event row is committed.
                    _callEntityHandlersService.CallHandlers(entity);
                }
                catch
                {
                    dbExecutor.RollbackTransaction();
                    throw;
                }
            }
        }

        private bool IsEventTypeNotExists(Guid typeId)
        {
            var select = new Select(_userConnection)
                .Column(Func.Count("Id")).From("SiteEventType")
                .Where("Id").IsEqual(Column.Parameter(typeId));
            return select.ExecuteScalar<int>() == 0;
        }

        /// <summary>
        /// Code fills both Name and Code, and the new type is always created active.
        /// </summary>
        private void InsertEventType(ContactEventTypeDto eventType, DBExecutor dbExecutor)
        {
            var insert = new Insert(_userConnection)
                .Into("SiteEventType")
                .Set("Id", Column.Parameter(eventType.Id))
                .Set("Name", Column.Parameter(eventType.Code))
                .Set("Code", Column.Parameter(eventType.Code))
                .Set("IsActive", Column.Parameter(true));
            insert.Execute(dbExecutor);
        }
    }
}
