using System;
namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
    public class RecencySegment : IRFMSegment
    {
        private int _from;
        private int _before;
        public RecencySegment(Guid id, int from, int before, int quantity)
        {
            Id = id;
            From = from;
            Before = before;
            Quantity = quantity;
        }

        public Guid Id { get; set; }

        /// <summary>
        /// Typed decimal to match the other segments, but stored as int, so the cast drops the
        /// fraction: 2.9 becomes 2.
        /// </summary>
        public decimal From
        {
            get => _from;
            set => _from = (int) value;
        }

        public decimal Before
        {
            get => _before;
            set => _before = (int) value;
        }

        public int Quantity { get; set; }
    }
}
