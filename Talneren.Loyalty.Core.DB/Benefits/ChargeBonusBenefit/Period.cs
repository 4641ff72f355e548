/*
 * A length of time counted in days or months; FromDays and FromMonths only wrap the public
 * constructor.
 */
namespace Talneren.Loyalty.Core.DB.Benefits.ChargeBonusBenefit
{
    public class Period
    {
        public int Duration { get; protected set; }
        public PeriodType Type { get; protected set; }

        /// <summary>
        /// Duration is not checked, so zero or negative counts are stored as given.
        /// </summary>
        public Period(PeriodType type, int duration)
        {
            Duration = duration;
            Type = type;
        }
        
        public static Period FromDays(int days)
        {
            return new Period(PeriodType.Days, days);
        }
        
        public static Period FromMonths(int months)
        {
            return new Period(PeriodType.Months, months);
        }

        protected Period()
        {
        }
    }
    
    public enum PeriodType
    {
        Months, Days
    }
}
