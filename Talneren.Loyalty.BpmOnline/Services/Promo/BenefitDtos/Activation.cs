/*
 * Type and date settings for when charged bonuses become active, either a fixed date or a period.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class Activation
    {
        public string Type { get; set; }

        public DateTime Date { get; set; }
        public PeriodDto Period { get; set; }
        public string DateType { get; set; }
    }
}
