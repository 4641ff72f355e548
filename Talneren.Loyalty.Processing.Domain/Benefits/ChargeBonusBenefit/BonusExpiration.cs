/*
 * Describes when charged bonuses expire: an expiry type, a date and a period, built either from
 * all three values or through NoExpire. The setters are protected, so the values are fixed once
 * the object is built.
 */
using System;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{
    public class BonusExpiration: IValueObject
    {
        public ExpireType Type { get; protected set; }
        public DateTime Date { get; protected set; }
        public Period Period { get; protected set; }

        public BonusExpiration(ExpireType expireType, DateTime date, Period period)
        {
            Type = expireType;
            Date = date;
            Period = period;
        }
        
        /// <summary>
        /// Date keeps its default value here and the period is zero days, so only Type tells that
        /// the bonuses do not expire.
        /// </summary>
        public static BonusExpiration NoExpire()
        {
            return new BonusExpiration()
            {
                Type = ExpireType.NoExpire,
                Period = Period.FromDays(0)
            };
        }

        protected BonusExpiration()
        {
        }
    }
}
