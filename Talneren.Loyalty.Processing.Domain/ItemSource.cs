/*
 * Pairs an identifier with a name, both set once; unlike the entities, this class does not derive
 * from BaseEntity.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain;

public class ItemSource
{
    public Guid Id { get; protected set; }
    public string Name { get; protected set; } = null!;

    public ItemSource(Guid id, string name)
    {
        Id = id;
        Name = name;
    }
}
