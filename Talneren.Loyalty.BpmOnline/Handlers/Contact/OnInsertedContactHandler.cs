/*
 * Converts a newly inserted contact into a ContactCreatedEvent and saves it as "ContactCreated",
 * with no filtering. CreateEvent resolves each column through the schema, copies plain values,
 * turns unset dates into null and adds the custom fields from the service. It sets country, city
 * and gender only when their values are loaded on the entity.
 */
using System;
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Services.CustomFieldService;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Contact
{
    public class OnInsertedContactHandler : IOnInsertedHandler
    {
        private readonly IEventLog _eventBus;
        /// <summary>
        /// Builds the CustomFields content of the event from the same entity; its result is
        /// assigned directly to the event.
        /// </summary>
        private readonly ICustomFieldService _customFieldService;

        public OnInsertedContactHandler(IEventLog eventBus, ICustomFieldService customFieldService)
        {
            _eventBus = eventBus;
            _customFieldService = customFieldService;
        }

        public void OnInserted(Entity entity)
        {
            var createdEvent = CreateEvent(entity);
            _eventBus.SaveEvent("ContactCreated", createdEvent);
        }

        private ContactCreatedEvent CreateEvent(Entity entity)
        {
            // Names are resolved through the schema so that each read uses the column's value
            // name. Some schema names differ from the event properties: MobilePhone feeds Phone,
            // GivenName feeds FirstName and SmrRegistrationDate feeds RegistrationDate.
            var idColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            var nameColumnName = entity.Schema.Columns.FindByName(nameof(ContactCreatedEvent.Name)).ColumnValueName;
            var phoneColumnName = entity.Schema.Columns.FindByName("MobilePhone").ColumnValueName;
            var emailColumnName = entity.Schema.Columns.FindByName(nameof(ContactCreatedEvent.Email)).ColumnValueName;
            var addressColumnName = entity.Schema.Columns.FindByName(nameof(ContactCreatedEvent.Address)).ColumnValueName;
            var surnameColumnName = entity.Schema.Columns.FindByName(nameof(ContactCreatedEvent.Surname)).ColumnValueName;
            var givenNameColumnName = entity.Schema.Columns.FindByName("GivenName").ColumnValueName;
            var middleNameColumnName = entity.Schema.Columns.FindByName(nameof(ContactCreatedEvent.MiddleName)).ColumnValueName;
            var birthDateColumnName = entity.Schema.Columns.FindByName("BirthDate").ColumnValueName;
            var registrationDateColumnName = entity.Schema.Columns.FindByName("SmrRegistrationDate").ColumnValueName;
            var brandColumnName = entity.Schema.Columns.FindByName("Brand").ColumnValueName;
            // Both dates are read before the initializer so that it can turn DateTime.MinValue
            // into null instead of sending that date.
            var birthDate = entity.GetTypedColumnValue<DateTime>(birthDateColumnName);
            var registrationDate = entity.GetTypedColumnValue<DateTime>(registrationDateColumnName);

            // These three are kept as column objects rather than value names, because country and
            // city are read as display values and gender is first checked for being loaded.
            var sexColumn = entity.Schema.Columns.FindByName(nameof(ContactCreatedEvent.Gender));
            var contactCountryColumn = entity.Schema.Columns.FindByName(nameof(ContactCreatedEvent.Country));
            var contactCityColumn = entity.Schema.Columns.FindByName(nameof(ContactCreatedEvent.City));


            // ContactId and RecordId both come from Id, and BrandId comes from the Brand column's
            // value name.
            var contactCreatedEvent = new ContactCreatedEvent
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
                RegistrationDate = registrationDate != DateTime.MinValue ? (DateTime?) registrationDate : null,
                CustomFields = _customFieldService.GetCustomFields(entity)
            };

            // Country is filled only when the CountryName value is loaded, and then it takes the
            // display text of the Country column rather than its Guid. Otherwise the property
            // keeps its default.
            if (entity.IsColumnValueLoaded("CountryName"))
            {
                contactCreatedEvent.Country = entity.GetColumnDisplayValue(contactCountryColumn);
            }

            // City follows the same rule: it is gated on CityName and filled with the City
            // column's display text.
            if (entity.IsColumnValueLoaded("CityName"))
            {
                contactCreatedEvent.City = entity.GetColumnDisplayValue(contactCityColumn);
            }

            // Gender is set only when its column value is loaded. GenderConverter returns null for
            // a Guid that is neither the male nor the female constant.
            if (entity.IsColumnValueLoaded(sexColumn))
            {
                contactCreatedEvent.Gender = GenderConverter.FromId(entity.GetTypedColumnValue<Guid>(sexColumn));
            }

            return contactCreatedEvent;
        }
    }
}
