/*
 * A value object that says when a promotion applies: a date range, the allowed days of the week
 * and an optional daily time window.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain;

public class PromoValidityPeriod : IValueObject
{
    public DateTime StartDate { get; protected set; }

    public DateTime FinishDate { get; protected set; }

    /// <summary>
    /// Keeps the caller's array itself, so later changes to that array show through here.
    /// </summary>
    public DayOfWeek[] DaysOfWeek { get; protected set; }

    /// <summary>
    /// Either time bound may be null, and this class does not check their order or range.
    /// </summary>
    public TimeSpan? StartTime { get; protected set; }
    public TimeSpan? FinishTime { get; protected set; }

    public PromoValidityPeriod(DateTime startDate, DateTime finishDate, DayOfWeek[] daysOfWeek, TimeSpan? startTime, TimeSpan? finishTime)
    {
        StartDate = startDate;
        FinishDate = finishDate;
        DaysOfWeek = daysOfWeek;
        StartTime = startTime;
        FinishTime = finishTime;
    }

    protected PromoValidityPeriod() { }
}
