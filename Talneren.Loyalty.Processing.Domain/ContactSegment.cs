/*
 * A named segment of contacts that covers either all contacts or the contacts that a storage
 * service reports as members.
 */
using Talneren.Loyalty.Processing.Domain.Exceptions;
using System;

namespace Talneren.Loyalty.Processing.Domain;

public class ContactSegment : BaseEntity
{
    public string Name { get; protected set; } = null!;
    public bool All { get; protected set; }

    public ContactSegment(Guid id, string name, bool isAllContacts)
    {
        Id = id;
        Name = name;
        All = isAllContacts;
    }

    public void Rename(string newName) => Name = newName;

    /// <summary>
    /// Changes only the all-contacts flag; membership of a single contact is still looked up
    /// through storage.
    /// </summary>
    public void UpdateContactIds(bool isAllContacts)
    {
        All = isAllContacts;
    }

    /// <summary>
    /// Returns true at once when All is set, so storage is queried only for segments that do not
    /// cover every contact.
    /// </summary>
    public bool ContainsContact(Contact contact, IContactInSegmentStorage segmentStorage) => 
        All || segmentStorage.ContactExistInSegment(contact, this);

    protected ContactSegment() { }
}
