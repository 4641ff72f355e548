/*
 * Declares two-way mapping between Guid ids and the Channel and SubscriptionStatus enums. The
 * lookups from an id back to an enum return nullable values.
 */
using System;
using Talneren.Loyalty.IntegrationEvents.Contact;

namespace Talneren.Loyalty.BpmOnline.Services.Subscription
{
    public interface ISubscriptionConverter
    {
        Guid ConvertToId(Channel channel);
        Guid ConvertToId(SubscriptionStatus channel);
        Channel? ConvertToChannel(Guid id);
        SubscriptionStatus? ConvertToStatus(Guid id);
    }
}
