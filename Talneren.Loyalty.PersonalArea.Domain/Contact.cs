/*
 * Models a loyalty contact: name, phone, email, address, brand, registration shop and date, custom
 * fields, subscriptions and extra external ids. The constructor fills all fields but Code and
 * PhoneConfirmed; most properties stay publicly settable afterwards, while ExternalId,
 * RegistrationDate, PhoneConfirmed and ExternalIds can change only inside the class or a subclass.
 * ContactAddress and ExternalId are small holders set once through their constructors.
 */
using System;
using System.Collections.Generic;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class Contact : BaseEntity
    {
        public string ExternalId { get; protected set; }

        public Name Name { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public Gender? Gender { get; set; }

        public ContactAddress Address { get; set; }

        public DateTime? Birthday { get; set; }

        /// <summary>
        /// Values are untyped objects, so readers must cast each entry to the type they expect.
        /// </summary>
        public Dictionary<string, object> CustomFields { get; set; }

        public IList<Subscription> Subscriptions { get; set; }

        public Shop RegistrationPlace { get; set; }

        public DateTime? RegistrationDate { get; protected set; }

        public bool PhoneConfirmed { get; protected set; }

        public string Code { get; set; }

        public Brand Brand { get; set; }

        public IList<ExternalId> ExternalIds { get; protected set; }

        public Contact(
            Guid id,
            string externalId,
            Name name,
            string email,
            string phone,
            ContactAddress address,
            Brand brand,
            Dictionary<string, object> customFields,
            IList<Subscription> subscriptions,
            Shop registrationPlace,
            DateTime? registrationDate = null,
            Gender? gender = null,
            DateTime? birthday = null,
            IList<ExternalId> externalIds = null)
        {
            Id = id;
            ExternalId = externalId;
            Name = name;
            Address = address;
            Brand = brand;
            CustomFields = customFields;
            Subscriptions = subscriptions;
            RegistrationPlace = registrationPlace;
            RegistrationDate = registrationDate;
            Phone = phone;
            Email = email;
            Gender = gender;
            Birthday = birthday;
            // Only ExternalIds gets a default: a null argument becomes an empty list, while a null
            // subscriptions or customFields stays null.
            ExternalIds = externalIds ?? new List<ExternalId>();
        }

        /// <summary>
        /// Nothing in this class clears the flag; it starts false since the constructor leaves it
        /// unset.
        /// </summary>
        public void ConfirmPhone()
        {
            PhoneConfirmed = true;
        }

        protected Contact() { }
    }

    public enum Gender
    {
        Male = 0,

        Female = 1,
    }

    public class ContactAddress
    {
        public string Country { get; protected set; }

        public string City { get; protected set; }

        public string Address { get; protected set; }

        public ContactAddress(string country, string city, string address)
        {
            Country = country;
            City = city;
            Address = address;
        }
    }

    /// <summary>
    /// A name and value pair stored in Contact.ExternalIds; both parts are set only through the
    /// constructor.
    /// </summary>
    public class ExternalId
    {
        public string Name { get; protected set; }
        public string Value { get; protected set; }

        public ExternalId(string name, string value)
        {
            Name = name;
            Value = value;
        }

        protected ExternalId() { }
    }
}
