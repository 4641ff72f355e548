/*
 * Renames a contact segment, sets its all-contacts flag, and tests whether a contact belongs to
 * it.
 */
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class ContactSegmentExtentions
    {
        public static void Rename(this ContactSegment contactSegment, string newName)
        {
            contactSegment.Name = newName;
        }
        /// <summary>
        /// Writes only the All flag; no contact ids are passed or stored.
        /// </summary>
        public static void UpdateContactIds(this ContactSegment contactSegment, bool isAllContacts)
        {
            contactSegment.All = isAllContacts;
        }
        public static bool ContainsContact(this ContactSegment contactSegment, Contact contact, IContactInSegmentStorage segmentStorage)
        {
            // With All set, every contact belongs without a storage lookup; otherwise storage
            // decides.
            return contactSegment.All || segmentStorage.ContactExistInSegment(contact, contactSegment);
        }
    }
}
