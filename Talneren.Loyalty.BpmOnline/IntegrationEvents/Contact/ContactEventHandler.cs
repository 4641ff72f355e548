/*
 * Applies contact integration events to the Contact table: it creates contacts, overwrites their
 * fields, stores their subscriptions and marks phones as confirmed. Each handler takes the contact
 * id from RecordId, falling back to ContactId when RecordId is Guid.Empty. Create and update share
 * one pipeline: columns are filled on an entity (address, custom fields, country and city lookups,
 * do-not-use flags), then the entity and its subscriptions are written inside a ReadUncommitted
 * transaction. After the commit, entity handlers run, subscription entities go to the entity
 * storage and segments are refreshed. An exception inside the try block triggers a rollback call
 * and is rethrown, while a missing contact on an update-type event is only logged.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;

using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;
using Common.Logging;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.BpmOnline.Services.Subscription;
using Talneren.Loyalty.BpmOnline.Services.EntityStorage;
using Talneren.Loyalty.BpmOnline.Services.CustomFieldService;
using Talneren.Loyalty.BpmOnline.Services.CallEntityHandlersService;
using Talneren.Loyalty.BpmOnline.Services.HandlerUserConnection;
using Talneren.Loyalty.BpmOnline.Services.UpdateSegmentService;

namespace Talneren.Loyalty.BpmOnline.IntegrationEvents.Contact
{
    /// <summary>
    /// Has one Handle overload per event type it subscribes to; all four read and write through the
    /// same user connection.
    /// </summary>
    public class ContactEventHandler : IIntegrationEventHandler<ContactCreatedEvent>, IIntegrationEventHandler<ContactUpdatedEvent>, IIntegrationEventHandler<ContactSubscriptionsUpdatedEvent>, IIntegrationEventHandler<PhoneConfirmedEvent>
    {
        private readonly ISubscriptionStorage _subscriptionStorage;
        private readonly ICustomFieldService _customFieldService;
        private readonly IEntityStorage _entityStorage;
        private readonly ILog _logger;
        private readonly ICallEntityHandlersService _callEntityHandlersService;
        /// <summary>
        /// Taken once from the handler connection in the constructor; every query, insert and
        /// entity in this class runs on it.
        /// </summary>
        private readonly UserConnection _userConnection;
        private readonly ISubscriptionService _subscriptionService;
        private readonly IUpdateSegmentService _updateSegmentService;

        public ContactEventHandler(ISubscriptionStorage subscriptionStorage, ICustomFieldService customFieldService, IEntityStorage entityStorage, ICallEntityHandlersService callEntityHandlersService, IHandlerUserConnection handlerUserConnection, ISubscriptionService subscriptionService, IUpdateSegmentService updateSegmentService)
        {
            _subscriptionStorage = subscriptionStorage;
            _customFieldService = customFieldService;
            _entityStorage = entityStorage;
            _callEntityHandlersService = callEntityHandlersService;
            _subscriptionService = subscriptionService;
            _updateSegmentService = updateSegmentService;
            _logger = LogManager.GetLogger("Loyalty");
            _userConnection = handlerUserConnection.UserConnection;
        }

        public void Handle(ContactCreatedEvent @event)
        {
            // For example, with RecordId empty and ContactId set, the contact is created under
            // ContactId.
            var contactId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ContactId;
            // A contact that already has this id is left untouched, so a repeated create event
            // does nothing.
            if (IsContactNotExists(contactId))
            {
                InsertContact(@event);
            }
        }

        private void InsertContact(ContactCreatedEvent @event)
        {
            // Resolves the id with the same rule as Handle, so the id checked for existence is the
            // one inserted.
            var contactId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ContactId;
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                // The lookup inserts, the contact row, the external ids and the subscription rows
                // all go through this executor, so they commit or roll back together.
                dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);
                try
                {
                    var schema = _userConnection.EntitySchemaManager.GetInstanceByName("Contact");
                    var entity = schema.CreateEntity(_userConnection);
                    entity.UseAdminRights = false;
                    // Defaults are applied first so that the explicit values set below override
                    // them.
                    entity.SetDefColumnValues();
                    // The id is set explicitly so that the record keeps the id carried by the
                    // event rather than a generated one.
                    entity.SetColumnValue("Id", contactId);
                    entity.SetColumnValue("GivenName", @event.FirstName);
                    entity.SetColumnValue("Surname", @event.Surname);
                    entity.SetColumnValue("MiddleName", @event.MiddleName);
                    entity.SetColumnValue("Email", @event.Email);
                    entity.SetColumnValue("MobilePhone", @event.Phone);
                    entity.SetColumnValue("BirthDate", @event.Birthday);
                    // GenderId becomes null when the event has no gender or one other than Female
                    // or Male.
                    entity.SetColumnValue("GenderId", GetGender(@event.Gender));
                    // The optional fields below are set only when present, so their schema
                    // defaults stay otherwise.
                    if (@event.RegistrationDate != null)
                        entity.SetColumnValue("SmrRegistrationDate", @event.RegistrationDate.Value);
                    if (@event.RegistrationShopId != Guid.Empty)
                        entity.SetColumnValue("SmrRegistrationPlaceId", @event.RegistrationShopId);
                    if (@event.BrandId != Guid.Empty)
                        entity.SetColumnValue("BrandId", @event.BrandId);
                    // Only the create path sets BrandId, which GetBrandEntityDto later joins on.
                    FillAddress(entity, @event.Address);
                    _customFieldService.FillCustomFields(entity, @event.CustomFields);
                    // May insert a new Country row through dbExecutor, so a rollback also discards
                    // that row.
                    FillCountry(entity, @event.Country, dbExecutor);
                    FillCity(entity, @event.City, dbExecutor);
                    // The do-not-use flags are computed before the insert so they are stored with
                    // the row.
                    ChangeSubscriptionStatuses(@event.Subscriptions, entity);
                    _callEntityHandlersService.InsertEntity(entity, dbExecutor);
                    // Runs after the insert because these rows reference the contact through its
                    // primary column value.
                    FillExternalIds(@event.ExternalIds, entity.PrimaryColumnValue, dbExecutor);
                    // The subscription rows also need the contact row to exist first; the returned
                    // entities are kept for saving after the commit.
                    var subscriptions = SaveSubscriptions(entity.GetTypedColumnValue<Guid>("Id"), @event.Subscriptions, dbExecutor);
                    // The handler calls, the storage saves and the segment refresh below run after
                    // this commit, so they are not part of the transaction.
                    dbExecutor.CommitTransaction();
                    _callEntityHandlersService.CallHandlers(entity);
                    foreach (var subscription in subscriptions)
                    {
                        _entityStorage.Save(subscription);
                    }
                    UpdateSegments(contactId);
                }
                catch
                {
                    // Any exception from the try block lands here; the rollback is called and the
                    // original exception is rethrown to the caller.
                    dbExecutor.RollbackTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts one SmrExternalContactId row per entry, as given, with no duplicate check; a
        /// null list inserts nothing.
        /// </summary>
        private void FillExternalIds(IList<ExternalId> externalIds, Guid contactId, DBExecutor dbExecutor)
        {
            if (externalIds != null)
            {
                foreach (var externalId in externalIds)
                {
                    var insert = new Insert(_userConnection)
                        .Into("SmrExternalContactId")
                        .Set("ContactId", Column.Parameter(contactId))
                        .Set("Name", Column.Parameter(externalId.Name))
                        .Set("Value", Column.Parameter(externalId.Value));
                    insert.Execute(dbExecutor);
                }
            }
        }

        /// <summary>
        /// A null list leaves both flags as they are: defaults on create, stored values on update.
        /// </summary>
        private static void ChangeSubscriptionStatuses(List<SubscriptionDto> subscriptions, Entity entity)
        {
            if (subscriptions != null)
            {
                ChangeSubscriptionStatus(subscriptions, entity, Channel.Email, "DoNotUseEmail");
                ChangeSubscriptionStatus(subscriptions, entity, Channel.Sms, "DoNotUseSms");
            }
        }

        private static void ChangeSubscriptionStatus(List<SubscriptionDto> subscriptions, Entity entity, Channel channelType, string columnName)
        {
            // Example: Email entries [Unsubscribed, Unsubscribed] give true; [Unsubscribed,
            // Subscribed] give false; no Email entries give false, so a list that lacks the
            // channel clears its flag.
            var subsByChannel = subscriptions.Where(x => x.Channel == channelType).ToList();
            var doNotUseChanel = subsByChannel.Count > 0 && subsByChannel.TrueForAll(x => x.Status  == SubscriptionStatus.Unsubscribed);
            entity.SetColumnValue(columnName, doNotUseChanel);

        }

        /// <summary>
        /// Entries for which the subscription storage returns null are left out of the result, so
        /// the caller only saves the entities that were actually produced.
        /// </summary>
        private IList<Entity> SaveSubscriptions(Guid contactId, List<SubscriptionDto> subscriptions, DBExecutor dbExecutor)
        {
            var savedEntities = new List<Entity>();
            if (subscriptions != null)
            {
                foreach (var subscription in subscriptions)
                {
                    var subscriptionEntity = _subscriptionStorage.Save(contactId, subscription, dbExecutor);
                    if(subscriptionEntity != null)
                       savedEntities.Add(subscriptionEntity);
                }
            }
            return savedEntities;
        }

        /// <summary>
        /// FillLookupColumnByName treats a Guid.Empty result as meaning that no row has this name.
        /// </summary>
        private Guid GetIdByName(string table, string name)
        {
            var select = new Select(_userConnection)
                .Column("Id").From(table)
                .Where("Name").IsEqual(Column.Parameter(name));
            // Adds no-lock hints to the lookup query.
            HintsHelper.SpecifyNoLockHints(select, true);
            return select.ExecuteScalar<Guid>();
        }

        /// <summary>
        /// The column name is derived from the table name, so "Country" sets CountryId and "City"
        /// sets CityId.
        /// </summary>
        private void FillLookupColumnByName(string table, string name, Entity entity, DBExecutor dbExecutor)
        {
            var id = GetIdByName(table, name);
            // An unknown name gets a new row with a fresh Guid, inserted inside the caller's
            // transaction.
            if (id == Guid.Empty)
            {
                id = Guid.NewGuid();
                var insert = new Insert(_userConnection)
                    .Into(table)
                    .Set("Id", Column.Parameter(id))
                    .Set("Name", Column.Parameter(name));
                insert.Execute(dbExecutor);
            }
            entity.SetColumnValue(table + "Id", id);
        }

        private void FillCountry(Entity entity, string countryName, DBExecutor dbExecutor)
        {
            // A null or empty name leaves the CountryId column unchanged.
            if (!string.IsNullOrEmpty(countryName))
                FillLookupColumnByName("Country", countryName, entity, dbExecutor);
        }

        private void FillCity(Entity entity, string cityName, DBExecutor dbExecutor)
        {
            // A null or empty name leaves the CityId column unchanged.
            if (!string.IsNullOrEmpty(cityName))
                FillLookupColumnByName("City", cityName, entity, dbExecutor);
        }

        private void FillAddress(Entity entity, string address)
        {
            if (!string.IsNullOrEmpty(address))
            {
                // The address type is set to Shipping only when an address is given; otherwise
                // both columns keep their current values.
                entity.SetColumnValue("AddressTypeId", Constants.AddressType.Shipping);
                entity.SetColumnValue("Address", address);
            }
        }

        /// <summary>
        /// Maps the event's gender to the platform's gender lookup ids; any other value, including
        /// null, maps to null.
        /// </summary>
        private Guid? GetGender(Gender? gender)
        {
            if (gender == Gender.Female)
                return Constants.Gender.Female;
            if (gender == Gender.Male)
                return Constants.Gender.Male;
            return null;
        }

        /// <summary>
        /// Counts the contacts with this id; zero means the create handler may insert it.
        /// </summary>
        private bool IsContactNotExists(Guid contactId)
        {
            var select = new Select(_userConnection)
                .Column(Func.Count("Id")).From("Contact")
                .Where("Id").IsEqual(Column.Parameter(contactId));
            return select.ExecuteScalar<int>() == 0;
        }

        /// <summary>
        /// Loads the contact with all its columns and overwrites it; unlike the create path,
        /// BrandId and external ids are not written here.
        /// </summary>
        public void Handle(ContactUpdatedEvent @event)
        {
            var contactId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ContactId;
            var select = new EntitySchemaQuery(_userConnection.EntitySchemaManager.FindInstanceByName("Contact")) { UseAdminRights = false };
            select.AddAllSchemaColumns(false);
            var entity = select.GetEntity(_userConnection, contactId);
            if (entity != null)
            {
                using (var dbExecutor = _userConnection.EnsureDBConnection())
                {
                    dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);
                    try
                    {
                        // These columns are overwritten without null checks, so a null value in
                        // the event clears the stored value.
                        entity.SetColumnValue("GivenName", @event.FirstName);
                        entity.SetColumnValue("Surname", @event.Surname);
                        entity.SetColumnValue("MiddleName", @event.MiddleName);
                        entity.SetColumnValue("Email", @event.Email);
                        entity.SetColumnValue("MobilePhone", @event.Phone);
                        entity.SetColumnValue("BirthDate", @event.Birthday);
                        entity.SetColumnValue("GenderId", GetGender(@event.Gender));
                        if (@event.RegistrationDate != null)
                            entity.SetColumnValue("SmrRegistrationDate", @event.RegistrationDate.Value);
                        if (@event.RegistrationShopId != Guid.Empty)
                            entity.SetColumnValue("SmrRegistrationPlaceId", @event.RegistrationShopId);
                        FillAddress(entity, @event.Address);
                        _customFieldService.FillCustomFields(entity, @event.CustomFields);
                        FillCountry(entity, @event.Country, dbExecutor);
                        FillCity(entity, @event.City, dbExecutor);
                        ChangeSubscriptionStatuses(@event.Subscriptions, entity);
                        // Writes the changed entity through the same executor as the lookup and
                        // subscription inserts.
                        _callEntityHandlersService.UpdateEntity(entity, dbExecutor);
                        var subscriptions = SaveSubscriptions(entity.GetTypedColumnValue<Guid>("Id"), @event.Subscriptions, dbExecutor);
                        dbExecutor.CommitTransaction();
                        _callEntityHandlersService.CallHandlers(entity);
                        foreach (var subscription in subscriptions)
                        {
                            _entityStorage.Save(subscription);
                        }
                        UpdateSegments(contactId);
                    }
                    catch
                    {
                        dbExecutor.RollbackTransaction();
                        throw;
                    }
                }
            }
            else
            {
                // A missing contact is only logged; the event is not retried and no exception is
                // raised.
                _logger.Error($"Contact update error: contact not found - {contactId}");
            }
        }


        /// <summary>
        /// Called after the commit on both the create and update paths, so segments see the saved
        /// contact.
        /// </summary>
        private void UpdateSegments(Guid contactId) {
            _updateSegmentService.UpdateContactInSegments(contactId);
        }

        /// <summary>
        /// Saves subscriptions for an existing contact without touching its columns, so the
        /// do-not-use flags are not recalculated here.
        /// </summary>
        public void Handle(ContactSubscriptionsUpdatedEvent @event)
        {
            var contactId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ContactId;
            if (CheckContactExist(contactId))
            {
                using (var dbExecutor = _userConnection.EnsureDBConnection())
                {
                    dbExecutor.StartTransaction(IsolationLevel.ReadUncommitted);
                    try
                    {
                        var subscriptions = SaveSubscriptions(contactId, @event.Subscriptions, dbExecutor);
                        dbExecutor.CommitTransaction();
                        foreach (var subscription in subscriptions)
                        {
                            _entityStorage.Save(subscription);
                        }

                        // The brand-wide mailing change below runs only when the event carries
                        // exactly one subscription.
                        if (@event.Subscriptions != null && @event.Subscriptions.Count == 1)
                        {
                            UnsubscribeFromAllMailingsIfIsRequired(contactId, @event.Subscriptions[0]);
                        }
                    }
                    catch
                    {
                        dbExecutor.RollbackTransaction();
                        throw;
                    }
                }
            }
            else
            {
                _logger.Error($"Subscription update error: contact not found - {contactId}");
            }
        }

        /// <summary>
        /// With no brand found, nothing changes. For each channel whose brand flag is set and that
        /// matches the subscription's channel, Unsubscribed sets all mailings on that channel to
        /// Unsubscribed, passing a list holding only the Service mailing type. Any other status
        /// sets them to Subscribed with a null list.
        /// </summary>
        private void UnsubscribeFromAllMailingsIfIsRequired(Guid contactId, SubscriptionDto subscription) {
            var brandEntityData = GetBrandEntityDto(contactId);
            if (brandEntityData != null) {
                if (brandEntityData.IsIgnoreTypesInEmailMailingsExceptService && subscription.Channel == Channel.Email) {
                    if (subscription.Status == SubscriptionStatus.Unsubscribed) {
                        _subscriptionService.SetSubscribeStatusToAllMailings(contactId, Constants.SubscriptionChannel.Email, Constants.BulkEmailSubsStatus.Unsubscribed, new List<Guid> { Constants.BulkEmailType.Service });
                    }
                    else
                    {
                        _subscriptionService.SetSubscribeStatusToAllMailings(contactId, Constants.SubscriptionChannel.Email, Constants.BulkEmailSubsStatus.Subscribed, null);
                    }
                }
                if (brandEntityData.IsIgnoreTypesInSmsMailingsExceptService && subscription.Channel == Channel.Sms) {
                    if (subscription.Status == SubscriptionStatus.Unsubscribed)
                    {
                        _subscriptionService.SetSubscribeStatusToAllMailings(contactId, Constants.SubscriptionChannel.Sms, Constants.BulkEmailSubsStatus.Unsubscribed, new List<Guid> { Constants.BulkEmailType.Service });
                    }
                    else
                    {
                        _subscriptionService.SetSubscribeStatusToAllMailings(contactId, Constants.SubscriptionChannel.Sms, Constants.BulkEmailSubsStatus.Subscribed, null);
                    }
                }
            }
        }

        /// <summary>
        /// The two flags are read from the brand's IsUnsubscribedAll...ExceptService columns; the
        /// property names differ from those column names.
        /// </summary>
        internal class BrandEntityDto
        {
            public Guid Id { get; set; }

            public bool IsIgnoreTypesInEmailMailingsExceptService { get; set; }

            public bool IsIgnoreTypesInSmsMailingsExceptService { get; set; }
        }

        /// <summary>
        /// The inner join means that a contact with no brand, or one whose brand has no SmrBrand
        /// row, yields null; only the first row is read.
        /// </summary>
        private BrandEntityDto GetBrandEntityDto(Guid contactId)
        {
            BrandEntityDto result = null;
            var select = new Select(_userConnection).
                Column("b", "Id").
                Column("b", "IsUnsubscribedAllEmailMailingsExceptService").
                Column("b", "IsUnsubscribedAllSMSMailingsExceptService").
                From("Contact").As("c").
                InnerJoin("SmrBrand").As("b").On("c", "BrandId").IsEqual("b", "Id").
                Where("c", "Id").IsEqual(Column.Parameter(contactId)
            );
            HintsHelper.SpecifyNoLockHints(select, true);
            // Opens its own connection rather than using the handler's transaction; it is called
            // after that transaction has been committed.
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var reader = select.ExecuteReader(dbExecutor))
                {
                    if (reader.Read())
                    {
                        result = new BrandEntityDto
                        {
                            Id = reader.GetGuid(0),
                            IsIgnoreTypesInEmailMailingsExceptService = reader.GetBoolean(1),
                            IsIgnoreTypesInSmsMailingsExceptService = reader.GetBoolean(2)
                        };
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Top(1) with COUNT returns a single count row; any count above zero means the contact
        /// exists.
        /// </summary>
        private bool CheckContactExist(Guid contactId)
        {
            var select = new Select(_userConnection)
                .From("Contact").Top(1)
                .Column(Func.Count("Id"))
                .Where("Id").IsEqual(Column.Parameter(contactId));

            HintsHelper.SpecifyNoLockHints(select, true);
            return select.ExecuteScalar<int>() > 0;
        }

        /// <summary>
        /// Sets PhoneConfirmed without a transaction (the executor is null) and runs the entity
        /// handlers, but does not refresh segments.
        /// </summary>
        public void Handle(PhoneConfirmedEvent @event)
        {
            var contactId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.ContactId;
            // Loads the contact with all schema columns before changing only PhoneConfirmed.
            var select = new EntitySchemaQuery(_userConnection.EntitySchemaManager.FindInstanceByName("Contact")) { UseAdminRights = false };
            select.AddAllSchemaColumns(false);
            var entity = select.GetEntity(_userConnection, contactId);
            if (entity != null)
            {
                entity.SetColumnValue("PhoneConfirmed", true);
                _callEntityHandlersService.UpdateEntity(entity, null);
                _callEntityHandlersService.CallHandlers(entity);
            }
            else
            {
                // As with the other update-type events, a missing contact is only logged.
                _logger.Error($"Phone confirmed error: contact not found - {contactId}");
            }
        }
    }
}
