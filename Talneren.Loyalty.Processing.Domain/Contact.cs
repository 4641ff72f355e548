/*
 * A customer with a parsed name, phone, brand, phone confirmation flag and external identifiers;
 * the constructor turns one name string into surname, first and middle names.
 */
using System;
using System.Collections.Generic;

using Talneren.Loyalty.Processing.Domain.Exceptions;

namespace Talneren.Loyalty.Processing.Domain;

public class Contact : BaseEntity
{
    public Name Name { get; set; } = null!;
    public string Phone { get; set; } = null!;
    public Brand Brand { get; set; } = null!;
    public bool PhoneConfirmed { get; set; }
    public IList<ExternalId> ExternalIds { get; protected set; } = null!;

    public Contact(Guid id, string name, string phone, Brand brand, IList<ExternalId>? externalIds = null)
    {
        Id = id;
        Name = StringToName(name);
        Phone = phone;
        Brand = brand;
        // A missing list becomes an empty one, so ExternalIds is not null after this constructor.
        ExternalIds = externalIds ?? new List<ExternalId>();
    }

    public string GetNameString()
    {
        if (Name == null)
        {
            return string.Empty;
        }

        return Name.ToString();
    }

    private Name StringToName(string nameString)
    {
        // A null string gives a Name whose three parts are all empty.
        if (nameString == null)
        {
            return new Name(string.Empty, string.Empty, string.Empty);
        }
        
        // Splits on single spaces, so "Smith Anna Marie" gives surname Smith, first name Anna and
        // middle name Marie; any words after the third are dropped, and double spaces produce
        // empty parts.
        var splitsName = nameString.Split(' ');

        return new Name(
            splitsName.Length > 1 ? splitsName[1] : string.Empty,
            splitsName[0],
            splitsName.Length > 2 ? splitsName[2] : string.Empty);
    }
    
    protected Contact() { }
}
