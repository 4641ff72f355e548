/*
 * A subscription type with a code, identified by the caller's Id.
 */
using System;

namespace Talneren.Loyalty.Core.DB.Model
{
    public class SubscriptionType : BaseEntity
    {
        public string Code { get; set; }
        
        public SubscriptionType(Guid id, string code)
        {
            Id = id;
            Code = code;
        }

        protected SubscriptionType()
        {
        }
    }
}
