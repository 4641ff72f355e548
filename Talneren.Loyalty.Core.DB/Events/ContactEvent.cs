/*
 * An event for a contact, with type, shop, time and free-form Data. No constructor is declared,
 * and outside code can set only Contact and Data.
 */
using System;
using System.Collections.Generic;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.DB.Events
{
    public class ContactEvent
    {
        public Guid Id { get; protected set; }
        public Contact Contact { get; set; }
        public ContactEventType Type { get; protected set; }
        public Shop Shop { get; protected set; }
        public DateTime DateTime { get; protected set; }
        public Dictionary<string, object> Data { get; set; }
    }
}
