/*
 * A subscription type code with its Guid; Subscription copies this Id into its TypeId.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain.Subscriptions
{
    public class SubscriptionType : BaseEntity
    {
        public string Code { get; set; }

        public SubscriptionType(Guid id, string code)
        {
            Id = id;
            Code = code;
        }

        protected SubscriptionType() { }
    }
}
