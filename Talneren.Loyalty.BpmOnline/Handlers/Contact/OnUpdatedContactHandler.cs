/*
 * Converts an updated contact into a ContactUpdatedEvent and saves it as "ContactUpdated" on every
 * update, with no filter. It follows the same steps as the insert handler: schema-resolved reads,
 * null for an unset birth date, custom fields from the service, and country, city and gender only
 * when loaded. Unlike the insert event, it carries no registration date.
 */
using System;
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Services.CustomFieldService;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Contact
{
    public class OnUpdatedContactHandler : IOnUpdatedHandler
    {
        private readonly IEventLog _eventBus;
        /// <summary>
        /// Supplies the CustomFields for the event from the updated entity; the result is assigned
        /// unchanged.
        /// </summary>
        private readonly ICustomFieldService _customFieldService;

        public OnUpdatedContactHandler(IEventLog eventBus, ICustomFieldService customFieldService)
        {
            _eventBus = eventBus;
            _customFieldService = customFieldService;
        }

        public void OnUpdated(Entity entity)
        {
            var updatedEvent = CreateEvent(entity);
            _eventBus.SaveEvent("ContactUpdated", updatedEvent);
        }

        private ContactUpdatedEvent CreateEvent(Entity entity)
        {
            // Each name goes through the schema to get the column's value name. MobilePhone feeds
            // Phone and GivenName feeds FirstName, while the other properties share their column's
            // name.
            var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            var nameColumnName = entity.Schema.Columns.FindByName(nameof(ContactUpdatedEvent.Name)).ColumnValueName;
            var phoneColumnName = entity.Schema.Columns.FindByName("MobilePhone").ColumnValueName;
            var emailColumnName = entity.Schema.Columns.FindByName(nameof(ContactUpdatedEvent.Email)).ColumnValueName;
            var addressColumnName = entity.Schema.Columns.FindByName(nameof(ContactUpdatedEvent.Address)).ColumnValueName;
            var surnameColumnName = entity.Schema.Columns.FindByName(nameof(ContactUpdatedEvent.Surname)).ColumnValueName;
            var givenNameColumnName = entity.Schema.Columns.FindByName("GivenName").ColumnValueName;
            var middleNameColumnName = entity.Schema.Columns.FindByName(nameof(ContactUpdatedEvent.MiddleName)).ColumnValueName;
            var birthDateColumnName = entity.Schema.Columns.FindByName("BirthDate").ColumnValueName;
            var brandColumnName = entity.Schema.Columns.FindByName("Brand").ColumnValueName;

            // These three are kept as column objects because country and city are read as display
            // text and gender is first checked for being loaded.
            var sexColumn = entity.Schema.Columns.FindByName(nameof(ContactUpdatedEvent.Gender));
            var contactCountryColumn = entity.Schema.Columns.FindByName(nameof(ContactUpdatedEvent.Country));
            var contactCityColumn = entity.Schema.Columns.FindByName(nameof(ContactUpdatedEvent.City));

            // Read ahead of the initializer so that a value of DateTime.MinValue can be sent as a
            // null Birthday.
            var birthDate = entity.GetTypedColumnValue<DateTime>(birthDateColumnName);

            // ContactId and RecordId both take the Id column, and BrandId takes the Brand column's
            // value.
            var contactUpdatedEvent = new ContactUpdatedEvent
            {
                ContactId = entity.GetTypedColumnValue<Guid>(idColumnName),
                RecordId = entity.GetTypedColumnValue<Guid>(idColumnName),
                BrandId = entity.GetTypedColumnValue<Guid>(brandColumnName),
                Name = entity.GetTypedColumnValue<string>(nameColumnName),
                Phone = entity.GetTypedColumnValue<string>(phoneColumnName),
                Email = entity.GetTypedColumnValue<string>(emailColumnName),
                Address = entity.GetTypedColumnValue<string>(addressColumnName),
                Surname = entity.GetTypedColumnValue<string>(surnameColumnName),
                FirstName = entity.GetTypedColumnValue<string>(givenNameColumnName),
                MiddleName = entity.GetTypedColumnValue<string>(middleNameColumnName),
                Birthday = birthDate != DateTime.MinValue ? (DateTime?) birthDate : null,
                CustomFields = _customFieldService.GetCustomFields(entity)
            };

            // Country is assigned only when CountryName is loaded on the entity, using the Country
            // column's display text; otherwise it keeps the event's default.
            if (entity.IsColumnValueLoaded("CountryName"))
            {
                contactUpdatedEvent.Country = entity.GetColumnDisplayValue(contactCountryColumn);
            }

            // City is gated on CityName in the same way and takes the City column's display text.
            if (entity.IsColumnValueLoaded("CityName"))
            {
                contactUpdatedEvent.City = entity.GetColumnDisplayValue(contactCityColumn);
            }

            // Gender is only touched when its column is loaded, and an unknown Guid still yields
            // null through GenderConverter.
            if (entity.IsColumnValueLoaded(sexColumn))
            {
                contactUpdatedEvent.Gender = GenderConverter.FromId(entity.GetTypedColumnValue<Guid>(sexColumn));
            }

            return contactUpdatedEvent;
        }
    }
}
