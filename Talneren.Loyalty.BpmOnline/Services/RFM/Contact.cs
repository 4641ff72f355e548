/*
 * Holds one contact's stored or recalculated recency, frequency and monetary values, the ids of
 * its three segments, and the purchases attached to it for the calculation; the initiation service
 * fills and compares these objects.
 */
using System;
using System.Collections.Generic;
namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
    public class Contact
    {
        public Contact(Guid id, int recency, int frequency, decimal monetary,
            Guid? recencySegmentId = null,
            Guid? frequencySegmentId = null,
            Guid? monetarySegmentId = null)
        {
            Id = id;
            Recency = recency;
            Frequency = frequency;
            Monetary = monetary;
            RecencySegmentId = recencySegmentId;
            FrequencySegmentId = frequencySegmentId;
            MonetarySegmentId = monetarySegmentId;
            // Purchases start empty and are added later by the loader; the property has no setter,
            // but the list itself can be changed.
            Purchases = new List<Purchase>(4);
        }

        public Guid Id { get; set; }
        
        public int Recency { get; set; }
        
        public int Frequency { get; set; }
        
        public decimal Monetary { get; set; }

        public Guid? RecencySegmentId { get; set; }

        public Guid? FrequencySegmentId { get; set; }

        public Guid? MonetarySegmentId { get; set; }

        public IList<Purchase> Purchases { get; }
    }
}
