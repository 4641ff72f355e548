/*
 * Describes when charged bonuses become active: on a fixed date, after a period, or at once.
 * Instances come from the three factory methods. Each one sets ActivateType together with the
 * fields that this type uses.
 */
namespace Talneren.Loyalty.Core.DB.Benefits.ChargeBonusBenefit
{
    public class BonusActivation
    {
        public ActivateType ActivateType { get; protected set; }
        public System.DateTime Date { get; protected set; }
        public Period Period { get; protected set; }
        public DateType DateType { get; protected set; }

        /// <summary>
        /// Date keeps default(DateTime); here only Period and DateType carry values.
        /// </summary>
        public static BonusActivation ThroughPeriod(Period period, DateType dateType)
        {
            return new BonusActivation
            {
                ActivateType = ActivateType.Period,
                Period = period,
                DateType = dateType
            };
        }

        /// <summary>
        /// Uses a zero-day Period instead of null, so code reading Period gets an object for this
        /// case too.
        /// </summary>
        public static BonusActivation Now(DateType dateType)
        {
            return new BonusActivation
            {
                ActivateType = ActivateType.Now,
                Period = Period.FromDays(0),
                DateType = dateType
            };
        }
        
        /// <summary>
        /// DateType stays at its enum default, Purchase.
        /// </summary>
        public static BonusActivation FromDate(System.DateTime date)
        {
            return new BonusActivation
            {
                ActivateType = ActivateType.Date,
                Period = Period.FromDays(0),
                Date = date
            };
        }

        protected BonusActivation()
        {
        }
    }
    
    public enum ActivateType
    {
        Date,
        Period,
        Now
    }

    public enum DateType
    {
        Purchase,
        Shipment
    }
}
