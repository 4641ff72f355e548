/*
 * Describes an RFM segment as a Guid id, a pair of From and Before decimals, and an integer
 * Quantity.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
    public interface IRFMSegment
    {
        Guid Id { get; set; }
        decimal From { get; set; }
        decimal Before {get; set;}
        int Quantity { get; set; }
    }
}
