/*
 * A contact's subscription on one channel: its status, subscription type, category, source and an
 * optional unsubscribe reason. The short constructor generates a new Guid and delegates to the
 * full one, which copies type.Id into TypeId and the reason's Id into ReasonId.
 */
using System;
using Talneren.Loyalty.PersonalArea.Domain.Service;

namespace Talneren.Loyalty.PersonalArea.Domain.Subscriptions
{
    public class Subscription : BaseEntity
    {
        public Channel Channel { get; set; }

        public SubscriptionStatus Status { get; set; }

        public SubscriptionType Type { get; set; }

        public Guid TypeId { get; set; }

        public string Category { get; set; }

        public string Source { get; set; }

        public UnsubscribeReason Reason { get; set; }

        public Guid? ReasonId { get; set; }

        public Subscription(Channel channel, SubscriptionStatus status, string category, string source, SubscriptionType type, UnsubscribeReason reason = null)
            : this(Guid.NewGuid(), channel, status, category, source, type, reason)
        {
        }

        public Subscription(Guid id,
            Channel channel,
            SubscriptionStatus status,
            string category,
            string source,
            SubscriptionType type,
            UnsubscribeReason reason = null)
        {
            // type must not be null; a null reason is allowed and leaves ReasonId null.
            Id = id;
            Channel = channel;
            Type = type;
            TypeId = type.Id;
            Status = status;
            Category = category;
            Source = source;
            Reason = reason;
            ReasonId = reason?.Id;
        }

        protected Subscription() { }
    }

    /// <summary>
    /// Explicit values keep each status's number fixed if members are reordered.
    /// </summary>
    public enum SubscriptionStatus
    {
        Subscribed = 0,

        NeedConfirmation = 1,

        Unsubscribed = 2
    }
}
