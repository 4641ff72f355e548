/*
 * A refund of a purchase in a shop, with its product lines. Every setter is protected, so only
 * derived classes or reflection can fill it.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.Core.DB.Model
{
    public class Refund : BaseEntity
    {
        public string Number { get; protected set; }
        public DateTime Date { get; protected set; }
        public Shop Shop { get; protected set; }
        public Purchase Purchase { get; protected set; }
        public IList<RefundProduct> Products { get; protected set; }
    }
}
