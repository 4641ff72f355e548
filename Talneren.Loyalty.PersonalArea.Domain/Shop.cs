/*
 * A shop with a code and name, used as a purchase's shop, a contact's registration place and an
 * event location.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class Shop : BaseEntity
    {
        public string Code { get; set; }
        public string Name { get; set; }

        public Shop(Guid id, string code, string name)
        {
            Id = id;
            Code = code;
            Name = name;
        }

        protected Shop() { }
    }
}
