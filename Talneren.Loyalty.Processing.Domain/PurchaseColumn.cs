/*
 * Describes one column of a purchase record: its name, its value type and whether it must be
 * present.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain
{
    public class PurchaseColumn
    {
        public string Name { get; protected set; }
        public ColumnType Type { get; protected set; }
        public bool IsRequired { get; protected set; }

        public PurchaseColumn(string name, ColumnType type, bool isRequired)
        {
            Name = name;
            Type = type;
            IsRequired = isRequired;
        }

        protected PurchaseColumn() { }
    }
}
