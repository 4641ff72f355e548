using System;

namespace Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit
{
    /// <summary>
    /// Тип срока окончания действия начисленных бонусов
    /// </summary>
    public enum ExpireType
    {
        /// <summary>
        /// Дата
        /// </summary>
        Date,
        /// <summary>
        /// Период
        /// </summary>
        Period,
        /// <summary>
        /// Бессрочный
        /// </summary>
        NoExpire
    }
    /// <summary>
    /// Срок окончания действия начисленных бонусов
    /// </summary>
    public class BonusExpiration: IValueObject
    {
        /// <summary>
        /// Every field is stored as given. Nothing checks that Date or Period fit the chosen
        /// ExpireType.
        /// </summary>
        public BonusExpiration(ExpireType expireType, DateTime date, int period, PeriodType periodType)
        {
            this.ExpireType = expireType;
            this.Date = date;
            this.Period = period;
            this.PeriodType = periodType;
        }
        /// <summary>
        /// Тип срока окончания действия начисленных бонусов
        /// </summary>
        public ExpireType ExpireType { get; protected set; }

        /// <summary>
        /// Дата срока окончания действия начисленных бонусов
        /// </summary>
        public DateTime Date { get; protected set; }
        
        /// <summary>
        /// Период 
        /// </summary>
        public int Period { get; protected set; }

        /// <summary>
        /// Тип периода
        /// </summary>
        public PeriodType PeriodType { get; protected set; }

        /// <summary>
        /// Без срока окончания
        /// </summary>
        /// <returns></returns>
        public static BonusExpiration NoExpire()
        {
            // Date stays at default(DateTime), Period at 0, and PeriodType at Months, the first
            // enum member.
            return new BonusExpiration
            {
                ExpireType = ExpireType.NoExpire
            };
        }

        /// <summary>
        /// Lets factory methods and derived types build instances through an object initializer.
        /// </summary>
        protected BonusExpiration()
        {
            
        }
    }
}
