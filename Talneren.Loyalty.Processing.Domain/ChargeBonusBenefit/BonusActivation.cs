using System;

namespace Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit
{
    /// <summary>
    /// Тип активации
    /// </summary>
    public enum ActivateType
    {
        /// <summary>
        /// Активация по дате
        /// </summary>
        Date,
        /// <summary>
        /// Активация по прошествии времени
        /// </summary>
        Period,
        /// <summary>
        /// Активация сразу
        /// </summary>
        Now
    }

    /// <summary>
    /// Активация начесленных бонусов
    /// </summary>
    public class BonusActivation: IValueObject
    {
        /// <summary>
        /// Every field is stored as given. Nothing checks that Date or Period fit the chosen
        /// ActivateType.
        /// </summary>
        public BonusActivation(ActivateType activateType, DateTime date, int period, PeriodType periodType)
        {
            this.ActivateType = activateType;
            this.Date = date;
            this.Period = period;
            this.PeriodType = periodType;
        }

        /// <summary>
        /// Тип активации
        /// </summary>
        public ActivateType ActivateType { get; protected set; }

        /// <summary>
        /// Дата активации
        /// </summary>
        public DateTime Date { get; protected set; }

        /// <summary>
        /// Период активации
        /// </summary>
        public int Period { get; protected set; }

        /// <summary>
        /// Тип периода активации
        /// </summary>
        public PeriodType PeriodType { get; protected set; }

        /// <summary>
        /// Активировать сразу
        /// </summary>
        /// <returns></returns>
        public static BonusActivation ActivateNow()
        {
            // Date stays at default(DateTime), Period at 0, and PeriodType at Months, the first
            // enum member.
            return new BonusActivation { ActivateType = ActivateType.Now, };
        }

        /// <summary>
        /// Lets factory methods and derived types build instances through an object initializer.
        /// </summary>
        protected BonusActivation()
        {
            
        }
    }
}
