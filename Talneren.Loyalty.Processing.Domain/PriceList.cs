/*
 * A named price list whose only change after construction is Rename.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain;

public class PriceList : BaseEntity
{
    public string Name { get; protected set; } = null!;

    protected PriceList()
    {
    }

    public PriceList(Guid id, string name)
    {
        Id = id;
        Name = name;
    }
    
    public void Rename(string newName) => Name = newName;
}
