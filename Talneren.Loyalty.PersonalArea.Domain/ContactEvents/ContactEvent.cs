/*
 * Logs something that happened to a contact: its event type, the shop and time, plus an untyped
 * data dictionary. Each event gets a fresh Guid on creation, and afterwards only Data and, through
 * UpdateContact, the contact can change.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.PersonalArea.Domain.ContactEvents
{
    public class ContactEvent
    {
        public Guid Id { get; protected set; }
        public Contact Contact { get; protected set; }
        public ContactEventType Type { get; protected set; }
        public Shop Shop { get; protected set; }
        public DateTime DateTime { get; protected set; }
        public Dictionary<string, object> Data { get; set; }

        public ContactEvent(Contact contact, ContactEventType type, Shop shop, DateTime dateTime,
            Dictionary<string, object> data)
        {
            Id = Guid.NewGuid();
            Contact = contact;
            Type = type;
            Shop = shop;
            DateTime = dateTime;
            Data = data;
        }

        public void UpdateContact(Contact contact)
        {
            Contact = contact;
        }

        protected ContactEvent() { }
    }
}
