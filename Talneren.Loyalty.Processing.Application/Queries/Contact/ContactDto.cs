/*
 * Contact data for query results; Id and AccountId carry IgnoreDataMember, so data-contract
 * serializers leave them out.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Talneren.Loyalty.Processing.Application.Queries.Contact
{
    public class ContactDto
    {
        [IgnoreDataMember]
        public Guid Id { get; set; }

        [Description("Имя")]
        public string Name { get; set; }

        [Description("Мобильный телефон")]
        public string MobilePhone { get; set; }

        [IgnoreDataMember]
        public Guid AccountId { get; set; }
    }
}
