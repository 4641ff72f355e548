/*
 * Carries the fields of a promo bonus-charge request: the promo id, a multiplier named Times,
 * naming and dates, and activation and expiration settings given either as a date or as a period
 * type and value.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public class IncreaseBonusChargeRequest
    {
        public Guid PromoId { get; set; }
        public int Times { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// StartDate and FinishDate are carried as text, unlike the nullable DateTime activation
        /// and expiration dates.
        /// </summary>
        public string StartDate { get; set; }

        public string FinishDate { get; set; }

        public string ActivationPeriodType { get; set; }

        public int ActivationPeriodValue { get; set; }
        
        public string ActivationType { get; set; }

        public DateTime? ActivationDate { get; set; }

        public string ActivationDateType { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public string ExpirationType { get; set; }

        public string ExpirationPeriodType { get; set; }

        public int ExpirationPeriodValue { get; set; }
    }
}
