/*
 * Attribute that records one entity Type, passed once to its constructor and afterwards readable
 * but never reassigned.
 */
using System;

namespace Talneren.Loyalty.ModulesWorker.Attributes.DB
{
    public class TableModifierAttribute : Attribute
    {
        private Type _entityClass;

        public TableModifierAttribute(Type EntityClass)
        {
            _entityClass = EntityClass;
        }

        public Type EntityClass { get => _entityClass; }
    }
}
