using System;

namespace Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonus {
    /// <summary>
    /// Holds a ValidityType alongside both a fixed Date and a Period counted in PeriodType units;
    /// all fields are present whatever the type.
    /// </summary>
    public class ChargeBonusValidityDto {
        public ValidityType ValidityType { get; set; }
        public DateTime Date { get; set; }
        public int Period { get; set; }
        public PeriodType PeriodType { get; set; }
    }
}
