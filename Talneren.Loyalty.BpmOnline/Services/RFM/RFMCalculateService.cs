using System;
using System.Linq;
namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
    public class RFMCalculateService : IRFMCalculateService
    {
        public RFMCalculateService()
        {
        }

        #region Methods: Public
        /// <summary>
        /// Вычисляет recency (количество дней с последней покупки). Если о покупках ничего нет - возвращает -1
        /// </summary>
        public int CalculateRecency(Contact contact)
        {
            if (contact.Purchases.Count == 0)
            {
                return -1;
            }
            DateTime lastPurchaseDate = contact.Purchases.Max(p => p.Date);
            // TimeSpan.Days counts whole days only, so a purchase 36 hours ago gives 1. A
            // future-dated purchase gives a negative value.
            return (DateTime.UtcNow - lastPurchaseDate).Days;
        }

        /// <summary>
        /// Вычисляет frequency (количество покупок)
        /// </summary>
        public int CalculateFrequency(Contact contact)
        {
            return contact.Purchases.Count;
        }

        /// <summary>
        /// Вычисляет monetary (суммарная стоимость всех покупок за выбранный период)
        /// </summary>
        public decimal CalculateMonetary(Contact contact)
        {
            // An empty purchase list sums to 0.
            return contact.Purchases.Sum(p => p.Total);
        }

        /// <summary>
        /// Returns a new Contact with the segment ids copied over. Its Purchases list is empty, not
        /// the input's.
        /// </summary>
        public Contact CalculateRFM(Contact contact)
        {
            int recency = CalculateRecency(contact);
            int frequency = CalculateFrequency(contact);
            decimal monetary = CalculateMonetary(contact);
            return new Contact(contact.Id, recency, frequency, monetary,
                contact.RecencySegmentId, contact.FrequencySegmentId, contact.MonetarySegmentId);
        }

        #endregion

    }
}
