/*
 * Named record with a Guid Id, both set once in the constructor and not derived from BaseEntity.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class ItemSource
    {
        public Guid Id { get; protected set; }
        public string Name { get; protected set; }

        public ItemSource(Guid id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
