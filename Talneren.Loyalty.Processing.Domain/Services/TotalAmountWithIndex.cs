/*
 * Mutable value type pairing a double total with an integer index; assignments copy it, so changes
 * to a copy leave the original untouched.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public struct TotalAmountWithIndex
    {
        public double TotalAmount { get; set; }

        public int Index { get; set; }
    }
}
