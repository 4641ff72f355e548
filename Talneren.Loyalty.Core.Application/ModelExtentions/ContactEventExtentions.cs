/*
 * Points a contact event at another contact by assigning its Contact property; nothing is saved
 * here.
 */
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.Core.DB.Events;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class ContactEventExtentions
    {
        public static void UpdateContact(this ContactEvent contactEvent, Contact contact)
        {
            contactEvent.Contact = contact;
        }
    }
}
