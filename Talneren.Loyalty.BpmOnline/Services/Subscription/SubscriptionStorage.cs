/*
 * Reads and writes contact subscriptions stored in two schemas: BulkEmailSubscription for the bulk
 * email channel and SmrSubscription for every other channel. Each entry point picks the schema and
 * its column names from the channel. Save turns a SubscriptionDto into an entity, creating source
 * and category dictionary rows by code when needed, and passes it to the entity-handler service on
 * the caller's DBExecutor. Load merges both tables into DTOs through a union query.
 * MoveToSmrSubscription moves non-email rows out of BulkEmailSubscription in batches of at most
 * 900, copying and deleting each batch in one transaction.
 */
using Common.Logging;
using Talneren.Loyalty.BpmOnline.Services.CallEntityHandlersService;
using Talneren.Loyalty.BpmOnline.Services.HandlerUserConnection;
using Talneren.Loyalty.IntegrationEvents.Contact;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;
using Column = Terrasoft.Core.DB.Column;

namespace Talneren.Loyalty.BpmOnline.Services.Subscription
{
    public class SubscriptionStorage : ISubscriptionStorage
    {
        private readonly UserConnection _userConnection;
        private readonly ISubscriptionConverter _converter;
        private readonly ILog _logger;
        private readonly ICallEntityHandlersService _callEntityHandlersService;

        public SubscriptionStorage(
            ISubscriptionConverter converter,
            ICallEntityHandlersService callEntityHandlersService,
            IHandlerUserConnection handlerUserConnection)
        {
            // All queries and entities in this class use the connection supplied by the
            // handler-connection service.
            _userConnection = handlerUserConnection.UserConnection;
            _converter = converter;
            _callEntityHandlersService = callEntityHandlersService;
            _logger = LogManager.GetLogger("Loyalty");
        }

        /// <summary>
        /// Сохранение подписки
        /// </summary>
        /// <param name="contactId"></param>
        /// <param name="subscriptionDto"></param>
        /// <param name="dbExecutor"></param>
        public Entity Save(Guid contactId, SubscriptionDto subscriptionDto, DBExecutor dbExecutor)
        {
            // Stays null if building the entity throws. If the handler call throws instead, the
            // error is logged and the built entity is still returned, so a non-null result does
            // not prove the write went through.
            Entity subscription = null;
            try
            {
                subscription = subscriptionDto.Channel == Channel.BulkEmail
                    ? GetBulkEmailSubscriptionEntity(subscriptionDto, contactId)
                    : GetSmrSubscriptionEntity(subscriptionDto, contactId);

                // An entity not found by Id was initialised as new and goes to InsertEntity. A
                // fetched one goes to UpdateEntity when marked Updated. Any other change type
                // leads to no handler call.
                switch (subscription.ChangeType)
                {
                    case EntityChangeType.Inserted:
                        _callEntityHandlersService.InsertEntity(subscription, dbExecutor);
                        break;
                    case EntityChangeType.Updated:
                        _callEntityHandlersService.UpdateEntity(subscription, dbExecutor);
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Save contact subscription error", e);
            }

            return subscription;
        }

        /// <summary>
        /// Создание и инициализации записи в SmrSubscription
        /// </summary>
        /// <param name="subscriptionDto"></param>
        /// <param name="contactId"></param>
        /// <returns></returns>
        private Entity GetSmrSubscriptionEntity(SubscriptionDto subscriptionDto, Guid contactId)
        {
            // Instantiates an entity of the SmrSubscription schema bound to the current
            // connection, to be either fetched or filled as new.
            var subscription = _userConnection.EntitySchemaManager
                .FindInstanceByName("SmrSubscription")
                .CreateEntity(_userConnection);
            subscription.UseAdminRights = false;
            // Tries to load the row by the DTO's Id. When none exists, defaults are applied and
            // the DTO's Id is kept as the key, so saving the same DTO twice updates the row
            // instead of creating a second one.
            if (!subscription.FetchFromDB(subscriptionDto.Id))
            {
                subscription.SetDefColumnValues();
                subscription.SetColumnValue("Id", subscriptionDto.Id);
            }
            subscription.SetColumnValue("SmrContactId", contactId);
            subscription.SetColumnValue("SmrChannelId", _converter.ConvertToId(subscriptionDto.Channel));
            subscription.SetColumnValue("SmrTypeId", subscriptionDto.TypeId);
            subscription.SetColumnValue("SmrStatusId", _converter.ConvertToId(subscriptionDto.Status));
            // A null code stores null. Otherwise GetSourceId's result is written as returned,
            // which can be null after an exception or Guid.Empty after a failed save.
            subscription.SetColumnValue("SmrSourceId", subscriptionDto.Source == null ? null : GetSourceId(subscriptionDto.Source));
            subscription.SetColumnValue("SmrCategoryId", subscriptionDto.Category == null ? null : GetCategoryId(subscriptionDto.Category));
            subscription.SetColumnValue("SmrUnsubscribeReasonId", subscriptionDto.UnsubscribeReasonId);
            return subscription;
        }


        /// <summary>
        /// Создание и инициализации записи в BulkEmailSubscription
        /// </summary>
        /// <param name="subscriptionDto"></param>
        /// <param name="contactId"></param>
        /// <returns></returns>
        private Entity GetBulkEmailSubscriptionEntity(SubscriptionDto subscriptionDto, Guid contactId)
        {
            // Same flow as GetSmrSubscriptionEntity, but with BulkEmailSubscription's column
            // names: ContactId, BulkEmailTypeId, BulkEmailSubsStatusId and the SmrSubscription*
            // lookups.
            var subscription = _userConnection.EntitySchemaManager
                .FindInstanceByName("BulkEmailSubscription")
                .CreateEntity(_userConnection);
            subscription.UseAdminRights = false;
            if (!subscription.FetchFromDB(subscriptionDto.Id))
            {
                subscription.SetDefColumnValues();
                subscription.SetColumnValue("Id", subscriptionDto.Id);
            }
            subscription.SetColumnValue("ContactId", contactId);
            subscription.SetColumnValue("SmrSubscriptionChannelId", _converter.ConvertToId(subscriptionDto.Channel));
            subscription.SetColumnValue("BulkEmailTypeId", subscriptionDto.TypeId);
            subscription.SetColumnValue("BulkEmailSubsStatusId", _converter.ConvertToId(subscriptionDto.Status));
            subscription.SetColumnValue("SmrSubscriptionSourceId", subscriptionDto.Source == null ? null : GetSourceId(subscriptionDto.Source));
            subscription.SetColumnValue("SmrSubscriptionCategoryId", subscriptionDto.Category == null ? null : GetCategoryId(subscriptionDto.Category));
            subscription.SetColumnValue("SmrUnsubscribeReasonId", subscriptionDto.UnsubscribeReasonId);
            return subscription;
        }

        /// <summary>
        /// Загрузка подписок
        /// </summary>
        /// <param name="contactId"></param>
        /// <returns></returns>
        public List<SubscriptionDto> Load(Guid contactId)
        {
            // Initial capacity only; the list grows with the number of rows read.
            var subscriptions = new List<SubscriptionDto>(5);

            // Both halves of the union must list columns in the same order, because the reader
            // below reads by position: 0 Id, 1 channel, 2 status, 3 type, 4 category code, 5
            // source code, 6 unsubscribe reason. Category and source are returned as codes through
            // left joins, so a missing lookup gives a null code.
            var select = new Select(_userConnection)
                            .From("BulkEmailSubscription").As("bes")
                            .Column("bes", "Id")
                            .Column("bes", "SmrSubscriptionChannelId").As("ChannelId")
                            .Column("bes", "BulkEmailSubsStatusId").As("StatusId")
                            .Column("bes", "BulkEmailTypeId").As("TypeId")
                            .Column("sc", "Code")
                            .Column("ss", "Code")
                            .Column("bes", "SmrUnsubscribeReasonId").As("UnsubscribeReasonId")
                            .LeftOuterJoin("SmrSubscriptionCategory").As("sc").On("bes", "SmrSubscriptionCategoryId").IsEqual("sc", "Id")
                            .LeftOuterJoin("SmrSubscriptionSource").As("ss").On("bes", "SmrSubscriptionSourceId").IsEqual("ss", "Id")
                            .Where("bes", "ContactId").IsEqual(Column.Parameter(contactId))
                        .Union(
                        new Select(_userConnection)
                            .From("SmrSubscription").As("sst")
                            .Column("sst", "Id")
                            .Column("sst", "SmrChannelId")
                            .Column("sst", "SmrStatusId")
                            .Column("sst", "SmrTypeId")
                            .Column("scs", "Code")
                            .Column("sss", "Code")
                            .Column("sst", "SmrUnsubscribeReasonId")
                            .LeftOuterJoin("SmrSubscriptionCategory").As("scs").On("sst", "SmrCategoryId").IsEqual("scs", "Id")
                            .LeftOuterJoin("SmrSubscriptionSource").As("sss").On("sst", "SmrSourceId").IsEqual("sss", "Id")
                            .Where("sst", "SmrContactId").IsEqual(Column.Parameter(contactId)));

            HintsHelper.SpecifyNoLockHints(select);

            using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader dr = select.ExecuteReader(dbExecutor))
                {
                    while (dr.Read())
                    {
                        // A row is skipped without notice when the converter cannot map its
                        // channel or status id, or when its type is null.
                        Channel? channel = _converter.ConvertToChannel(dr.GetGuid(1));
                        SubscriptionStatus? status = _converter.ConvertToStatus(dr.GetGuid(2));
                        if (channel.HasValue && status.HasValue && !dr.IsDBNull(3))
                        {
                            var subscription = new SubscriptionDto
                            {
                                Id = dr.GetGuid(0),
                                Channel = channel.Value,
                                Status = status.Value,
                                TypeId = dr.GetGuid(3),
                                Category = dr.IsDBNull(4) ? null : dr.GetString(4),
                                Source = dr.IsDBNull(5) ? null : dr.GetString(5),
                                UnsubscribeReasonId = dr.IsDBNull(6) ? (Guid?)null : dr.GetGuid(6)
                            };
                            subscriptions.Add(subscription);
                        }
                    }
                }
            }
            return subscriptions;
        }

        /// <summary>
        /// Загрузка всех имеющихся записей в BulkEmailSubscription, кроме уже сохраненных, по каналу
        /// </summary>
        /// <param name="contactId"></param>
        /// <param name="channelId"></param>
        /// <param name="exceptTypes"></param>
        /// <returns></returns>
        public EntityCollection LoadAllMailingsSubscriptionEntity(Guid contactId, Guid channelId, IList<Guid> exceptTypes)
        {
            string subscriptionSchemaName, channelSchemaName, typeSchemaName, contactSchemaName;
            // The email channel id selects BulkEmailSubscription and its column names. Any other
            // id selects SmrSubscription. The variables hold filter column paths, not only schema
            // names.
            if (channelId == Constants.SubscriptionChannel.Email)
            {
                subscriptionSchemaName = "BulkEmailSubscription";
                channelSchemaName = "SmrSubscriptionChannel";
                typeSchemaName = "BulkEmailType";
                contactSchemaName = "Contact";
            }
            else
            {
                subscriptionSchemaName = "SmrSubscription";
                channelSchemaName = "SmrChannel";
                typeSchemaName = "SmrType";
                contactSchemaName = "SmrContact";
            }

            var esq = new EntitySchemaQuery(_userConnection.EntitySchemaManager.GetInstanceByName(subscriptionSchemaName))
            {
                UseAdminRights = false
            };
            esq.AddAllSchemaColumns();

            // Restricts the result to one contact and one channel in the chosen schema.
            esq.Filters.Add(esq.CreateFilterWithParameters(FilterComparisonType.Equal, contactSchemaName, contactId));
            esq.Filters.Add(esq.CreateFilterWithParameters(FilterComparisonType.Equal, channelSchemaName, channelId));
            // A null or empty exceptTypes list adds no type filter, so every subscription of that
            // contact and channel is returned. Otherwise the listed types are excluded.
            if (exceptTypes != null && exceptTypes.Count > 0)
            {
                var list = exceptTypes.Select(t => t.ToString()).ToList();
                // Type ids are passed as strings to the NotEqual filter over the list.
                esq.Filters.Add(esq.CreateFilterWithParameters(FilterComparisonType.NotEqual, typeSchemaName, list, false));
            }

            return esq.GetEntityCollection(_userConnection);
        }

        /// <summary>
        /// Загрузка Id из справочника "Типы рассылок"
        /// </summary>
        /// <param name="exceptTypes"></param>
        /// <returns></returns>
        public IList<Guid> LoadAllBulkEmailTypeIds(IList<Guid> exceptTypes)
        {
            // Returns every BulkEmailType Id, minus the ones in exceptTypes when that list is
            // non-empty.
            var list = new List<Guid>();

            var select = new Select(_userConnection)
                .From("BulkEmailType").As("bes")
                .Column("Id");

            if (exceptTypes != null && exceptTypes.Count > 0)
                select.Where("Id")
                    .Not().In(Column.Parameters(exceptTypes));

            HintsHelper.SpecifyNoLockHints(select);

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var dr = select.ExecuteReader(dbExecutor))
                {
                    while (dr.Read())
                    {
                        list.Add(dr.GetGuid(0));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Создание подписки с начальными значениями
        /// </summary>
        /// <param name="contactId"></param>
        /// <param name="channelId"></param>
        /// <param name="statusId"></param>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public Entity CreateSubscriptionEntity(Guid contactId, Guid channelId, Guid statusId, Guid typeId)
        {
            Entity subscription;
            // Builds an unsaved entity with SetDefColumnValues and no explicit Id. Nothing is
            // fetched or written here; the caller must save it.
            if (channelId == Constants.SubscriptionChannel.Email)
            {
                subscription = _userConnection.EntitySchemaManager.FindInstanceByName("BulkEmailSubscription").CreateEntity(_userConnection);
                subscription.UseAdminRights = false;
                subscription.SetDefColumnValues();
                subscription.SetColumnValue("ContactId", contactId);
                subscription.SetColumnValue("SmrSubscriptionChannelId", channelId);
                subscription.SetColumnValue("BulkEmailTypeId", typeId);
                subscription.SetColumnValue("BulkEmailSubsStatusId", statusId);
            }
            else
            {
                subscription = _userConnection.EntitySchemaManager.FindInstanceByName("SmrSubscription").CreateEntity(_userConnection);
                subscription.UseAdminRights = false;
                subscription.SetDefColumnValues();
                subscription.SetColumnValue("SmrContactId", contactId);
                subscription.SetColumnValue("SmrChannelId", channelId);
                subscription.SetColumnValue("SmrTypeId", typeId);
                subscription.SetColumnValue("SmrStatusId", statusId);
            }
            return subscription;
        }

        /// <summary>
        /// Looks up a source by Code and creates it when absent, using the code as both Code and
        /// Name. Returns the Id on success, Guid.Empty when the insert reports failure, and null on
        /// any exception.
        /// </summary>
        private Guid? GetSourceId(string sourceCode)
        {
            try
            {
                var sourceEntity = _userConnection.EntitySchemaManager
                    .FindInstanceByName("SmrSubscriptionSource")
                    .CreateEntity(_userConnection);
                if (sourceEntity.FetchFromDB("Code", sourceCode, false) == false)
                {
                    sourceEntity.SetDefColumnValues();
                    sourceEntity.SetColumnValue("Code", sourceCode);
                    sourceEntity.SetColumnValue("Name", sourceCode);
                    if (sourceEntity.Save(false, true) == false)
                        return Guid.Empty;
                }
                return sourceEntity.GetTypedColumnValue<Guid>("Id");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same get-or-create by Code as GetSourceId, applied to SmrSubscriptionCategory, with the
        /// same Guid.Empty and null results on failure.
        /// </summary>
        private Guid? GetCategoryId(string categoryCode)
        {
            try
            {
                var categoryEntity = _userConnection.EntitySchemaManager
                    .FindInstanceByName("SmrSubscriptionCategory")
                    .CreateEntity(_userConnection);
                if (categoryEntity.FetchFromDB("Code", categoryCode, false) == false)
                {
                    categoryEntity.SetDefColumnValues();
                    categoryEntity.SetColumnValue("Code", categoryCode);
                    categoryEntity.SetColumnValue("Name", categoryCode);
                    if (categoryEntity.Save(false, true) == false)
                        return Guid.Empty;
                }
                return categoryEntity.GetTypedColumnValue<Guid>("Id");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Сохранение коллекции подписок контакта.
        /// </summary>
        /// <param name="subscriptions"></param>
        public void Save(EntityCollection subscriptions)
        {
            // Saves each entity on its own, not through the handler service and not in a shared
            // transaction. An exception stops the loop, leaving the remaining entities unsaved.
            foreach (var subscription in subscriptions)
            {
                subscription.Save(false, false);
            }
        }

        public void MoveToSmrSubscription()
        {
            // Stops only when a batch comes back empty. Progress depends on InsertBatchAndDelete
            // removing each migrated batch so the next query sees new rows. A failed batch is
            // rolled back and its exception ends the loop.
            var subscriptions = LoadBatch();

            while (subscriptions.Count > 0)
            {
                InsertBatchAndDelete(subscriptions);
                subscriptions = LoadBatch();
            }
        }

        private List<Subscription> LoadBatch()
        {
            // Caps each batch at 900 rows, which also bounds the number of Id parameters in the
            // delete.
            const int limit = 900;

            var subscriptions = new List<Subscription>(limit);

            // Selects non-email rows from BulkEmailSubscription. Reads below depend on this column
            // order, with positions 5 to 7 nullable.
            var select = new Select(_userConnection)
                .Top(limit)
                .From("BulkEmailSubscription").As("bes")
                .Column("bes", "Id")
                .Column("bes", "SmrSubscriptionChannelId")
                .Column("bes", "BulkEmailSubsStatusId")
                .Column("bes", "BulkEmailTypeId")
                .Column("bes", "ContactId")
                .Column("bes", "SmrSubscriptionCategoryId")
                .Column("bes", "SmrSubscriptionSourceId")
                .Column("bes", "SmrUnsubscribeReasonId")
                .Where("bes", "SmrSubscriptionChannelId").IsNotEqual(Column.Const(Constants.SubscriptionChannel.Email));

            HintsHelper.SpecifyNoLockHints(select);

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader dr = select.ExecuteReader(dbExecutor))
                {
                    while (dr.Read())
                    {
                        var subscription = new Subscription
                        {
                            Id = dr.GetGuid(0),
                            Channel = dr.GetGuid(1),
                            Status = dr.GetGuid(2),
                            Type = dr.GetGuid(3),
                            Contact = dr.GetGuid(4),
                            Category = dr.IsDBNull(5) ? (Guid?)null : dr.GetGuid(5),
                            Source = dr.IsDBNull(6) ? (Guid?)null : dr.GetGuid(6),
                            UnsubscribeReason = dr.IsDBNull(7) ? (Guid?)null : dr.GetGuid(7)
                        };
                        subscriptions.Add(subscription);
                    } 
                }
            }
            return subscriptions;
        }

        private void InsertBatchAndDelete(List<Subscription> subs)
        {
            // One Insert collects every row of the batch; each Values() call starts the next row.
            var insert = new Insert(_userConnection).Into("SmrSubscription");
            foreach (var sub in subs)
            {
                insert.Values()
                    .Set("Id", Column.Const(sub.Id))
                    .Set("SmrContactId", Column.Const(sub.Contact))
                    .Set("SmrChannelId", Column.Const(sub.Channel))
                    .Set("SmrTypeId", Column.Const(sub.Type))
                    .Set("SmrStatusId", Column.Const(sub.Status));

                // The three nullable ids are set on the row just started by Values(), after its
                // required columns.
                insert.Set("SmrCategoryId", Column.Const(sub.Category));
                insert.Set("SmrSourceId", Column.Const(sub.Source));
                insert.Set("SmrUnsubscribeReasonId", Column.Const(sub.UnsubscribeReason));
            }

            // Deletes exactly the ids that were copied, so the next LoadBatch call does not pick
            // them up again.
            var delete = new Delete(_userConnection).From("BulkEmailSubscription")
                .Where("Id").In(Column.Parameters(subs.Select(s => s.Id)));
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                // Insert and delete run in one transaction at ReadUncommitted isolation. On any
                // error both are rolled back and the exception is rethrown, so a batch is never
                // deleted without its copy.
                dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);
                try
                {
                    insert.Execute(dbExecutor);
                    delete.Execute(dbExecutor);
                    dbExecutor.CommitTransaction();
                }
                catch
                {
                    dbExecutor.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Carries one BulkEmailSubscription row as raw ids from LoadBatch to InsertBatchAndDelete.
        /// </summary>
        private class Subscription
        {
            public Guid Id { get; set; }
            public Guid Channel { get; set; }
            public Guid Status { get; set; }
            public Guid Type { get; set; }
            public Guid Contact { get; set; }
            public Guid? Category { get; set; }
            public Guid? Source { get; set; }
            public Guid? UnsubscribeReason { get; set; }
        }
    }
}
