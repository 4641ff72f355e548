/*
 * A period, given as a type string and an integer count.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class PeriodDto
    {
        public string Type { get; set; }
        public int Period { get; set; }
    }
}
