/*
 * Declares setting one subscription status for a contact on one channel across all mailings,
 * except the listed types.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.Subscription
{
    public interface ISubscriptionService
    {
        void SetSubscribeStatusToAllMailings(Guid contactId, Guid channelId, Guid statusId, IList<Guid> exceptTypes);
    }
}
