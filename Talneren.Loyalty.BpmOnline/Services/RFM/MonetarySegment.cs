/*
 * Describes one monetary segment with an id, decimal From and Before bounds and a Quantity; unlike
 * the frequency and recency segments, the bounds keep their fractional part.
 */
using System;
namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
    public class MonetarySegment : IRFMSegment
    {
        public MonetarySegment(Guid id, decimal from, decimal before, int quantity)
        {
            Id = id;
            From = from;
            Before = before;
            Quantity = quantity;
        }

        public Guid Id { get; set; }
        
        public decimal From { get; set; }
        
        public decimal Before { get; set; }
        
        public int Quantity { get; set; }
    }
}
