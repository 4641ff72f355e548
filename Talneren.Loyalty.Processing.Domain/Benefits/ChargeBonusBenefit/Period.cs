/*
 * A length of time counted in days or months, built directly or through FromDays and FromMonths.
 * Duration is stored exactly as given, with no check on its sign or size.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{
    public class Period
    {
        public int Duration { get; protected set; }
        public PeriodType Type { get; protected set; }

        public Period(PeriodType type, int duration)
        {
            Duration = duration;
            Type = type;
        }

        public static Period FromDays(int days)
            => new Period(PeriodType.Days, days);

        public static Period FromMonths(int months)
            => new Period(PeriodType.Months, months);

        protected Period()
        { }
    }
}
