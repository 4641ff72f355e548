/*
 * Describes when charged bonuses expire: on a date, after a period, or not at all. The public
 * constructor stores all three fields as given, and NoExpire builds the no-expiry case.
 */
using System;

namespace Talneren.Loyalty.Core.DB.Benefits.ChargeBonusBenefit
{
    public class BonusExpiration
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
        /// Period is zero days rather than null, and Date keeps default(DateTime).
        /// </summary>
        public static BonusExpiration NoExpire()
        {
            return new BonusExpiration
            {
                Type = ExpireType.NoExpire,
                Period = Period.FromDays(0)
            };
        }
        
        protected BonusExpiration()
        {
        }
    }
    
    public enum ExpireType
    {
        Date,
        Period,
        NoExpire
    }
}
