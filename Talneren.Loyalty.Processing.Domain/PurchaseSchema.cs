/*
 * Lists the columns that make up a purchase record.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Domain
{
    public class PurchaseSchema
    {
        public IList<PurchaseColumn> Items { get; }

        public PurchaseSchema(IList<PurchaseColumn> items)
        {
            // Stores the caller's list itself, not a copy.
            Items = items;
        }
    }
}
