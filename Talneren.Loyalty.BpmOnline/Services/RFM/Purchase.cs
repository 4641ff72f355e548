/*
 * Carries one purchase's id, date and total, which the RFM calculation turns into recency,
 * frequency and monetary values.
 */
using System;
namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
    public class Purchase
    {
        public Purchase(Guid id, DateTime date, decimal total)
        {
            Id = id;
            Date = date;
            Total = total;
        }

        public Guid Id { get; set; }
        
        public DateTime Date { get; set; }
        
        public decimal Total { get; set; }
    }
}
