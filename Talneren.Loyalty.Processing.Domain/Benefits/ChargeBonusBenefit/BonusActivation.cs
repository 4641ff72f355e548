using System;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{
    /// <summary>
    /// Value object describing when charged bonuses become active. Instances come only from the
    /// static factories below.
    /// </summary>
    public class BonusActivation: IValueObject
    {
        /// <summary>
        /// Тип активации
        /// </summary>
        public ActivateType ActivateType { get; protected set; }
        
        /// <summary>
        /// Дата активации если тип activateType - активация в определенную дату (date)
        /// </summary>
        public DateTime Date { get; protected set; }
        
        /// <summary>
        /// Период распределения если тип ActivateType - активация через период (period)
        /// </summary>
        public Period Period { get; protected set; }

        /// <summary>
        /// Относительно чего активировать
        /// Или по дате покупки или на определенную дату
        /// </summary>
        public DateType DateType { get; protected set; }
        
        /// <summary>
        /// Date keeps its default; only the period and the reference date type are set.
        /// </summary>
        public static BonusActivation ThroughPeriod(Period period, DateType dateType)
        {
            return new BonusActivation()
            {
                ActivateType = ActivateType.Period,
                Period = period,
                DateType = dateType
            };
        }
        
        /// <summary>
        /// Immediate activation uses a zero-day period, and Date keeps its default.
        /// </summary>
        public static BonusActivation Now(DateType dateType)
        {
            return new BonusActivation()
            {
                ActivateType = ActivateType.Now,
                Period = Period.FromDays(0),
                DateType = dateType
            };
        }
        
        /// <summary>
        /// Activation on a fixed date. DateType is not set and keeps its default, and Period is
        /// zero days.
        /// </summary>
        public static BonusActivation FromDate(DateTime date)
        {
            return new BonusActivation()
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
}
