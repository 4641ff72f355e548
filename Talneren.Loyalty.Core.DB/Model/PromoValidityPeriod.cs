using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Период действия бонусной акции
    /// </summary>
    public class PromoValidityPeriod
    {
        /// <summary>
        /// Начало периода
        /// </summary>
        public DateTime StartDate { get; protected set; }

        /// <summary>
        /// Окончание периода
        /// </summary>
        public DateTime FinishDate { get; protected set; }

        /// <summary>
        /// Дни недели, по которым акция работает
        /// </summary>
        public DayOfWeek[] DaysOfWeek { get; protected set; }

        /// <summary>
        /// Время начала действия акции
        /// </summary>
        public TimeSpan? StartTime { get; protected set; }

        /// <summary>
        /// Время окончания действия акции
        /// </summary>
        public TimeSpan? FinishTime { get; protected set; }

        /// <summary>
        /// All values are stored as given, so callers keep the start before the finish. The
        /// DaysOfWeek array is held by reference, so later edits to it show here.
        /// </summary>
        public PromoValidityPeriod(DateTime startDate, DateTime finishDate, DayOfWeek[] daysOfWeek,
            TimeSpan? startTime, TimeSpan? finishTime)
        {
            StartDate = startDate;
            FinishDate = finishDate;
            DaysOfWeek = daysOfWeek;
            StartTime = startTime;
            FinishTime = finishTime;
        }

        protected PromoValidityPeriod()
        {
        }
    }
}
