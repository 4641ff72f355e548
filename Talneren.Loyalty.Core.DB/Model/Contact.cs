using System;
using System.Collections.Generic;
using Talneren.Loyalty.Core.DB.Enums;
using Talneren.Loyalty.Core.DB.Service;
using Talneren.Loyalty.Core.DB.Structs;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    public class Contact : BaseEntity
    {
        /// <summary>
        /// A single external id string kept alongside the ExternalIds collection. It is set only at
        /// construction.
        /// </summary>
        public string ExternalId { get; protected set; }
        /// <summary>
        /// Name cleans its parts on construction, so they may differ from the raw input.
        /// </summary>
        public Name Name { get; set; }

        /// <summary> Номер телефона </summary>
        public string Phone { get; set; }

        /// <summary> Email </summary>
        public string Email { get; set; }

        /// <summary>
        /// Gender 
        /// </summary>
        public Gender? Gender { get; set; }

        /// <summary> Address </summary>
        public ContactAddress? Address { get; set; }

        /// <summary> Birthday </summary>
        public DateTime? Birthday { get; set; }

        /// <summary> Дополнительные поля </summary>
        public Dictionary<string, object?>? CustomFields { get; set; }

        public IList<Subscription> Subscriptions { get; set; }

        /// <summary> Место создания </summary>
        public Shop RegistrationPlace { get; set; }

        /// <summary>
        /// Дата создания
        /// </summary>
        public DateTime? RegistrationDate { get; protected set; }

        /// <summary>
        /// The constructor does not set this, so it starts false.
        /// </summary>
        public bool PhoneConfirmed { get; protected set; }
        public string Code { get; set; }
        public Brand Brand { get; set; }

        /// <summary>
        /// Collection of external identifiers associated with the client.<br/>
        /// Supposed to have normalized list of external identifiers, e.g. external CRM systems, etc.
        /// </summary>
        public IList<ExternalId> ExternalIds { get; protected set; }

        public Contact(Guid id, string externalId,
            Name name, string email, string phone, ContactAddress? address, Brand? brand,
            Dictionary<string, object?>? customFields, IList<Subscription>? subscriptions, Shop registrationPlace,
            DateTime? registrationDate = default, Gender? gender = default, DateTime? birthday = default,
            IList<ExternalId>? externalIds = null)
        {
            Id = id;
            ExternalId = externalId;
            Name = name;
            Address = address;
            Brand = brand;
            CustomFields = customFields;
            Subscriptions = subscriptions;
            RegistrationPlace = registrationPlace;
            // Defaults to null. It is not filled with the current time.
            RegistrationDate = registrationDate;


            // Phone and Email are stored as given. No PhoneConverter or EmailConverter
            // normalization happens here.
            Phone = phone;
            Email = email;
            Gender = gender;
            Birthday = birthday;

            // A null externalIds becomes an empty list, so ExternalIds is not null after this
            // constructor.
            ExternalIds = externalIds ?? new List<ExternalId>();
        }

        protected Contact()
        {
        }

    }
}
