/*
 * Query for a contact by phone number, answered with a ContactDto.
 */
using Talneren.Common.CQRS;

namespace Talneren.Loyalty.Processing.Application.Queries.Contact
{
    public class ContactByPhoneQuery : IQuery<ContactDto>
    {
        public string Phone { get; set; }
    }
}
