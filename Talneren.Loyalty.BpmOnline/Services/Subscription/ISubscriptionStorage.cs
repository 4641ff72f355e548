/*
 * Declares persistence for contact subscriptions. It saves a SubscriptionDto through a
 * caller-supplied DBExecutor and loads a contact's DTOs. It also loads or creates mailing
 * subscription entities per channel, with some types excluded, lists bulk email type ids, saves
 * entity collections, and provides a parameterless MoveToSmrSubscription.
 */
using System;
using System.Collections.Generic;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.Subscription
{
    public interface ISubscriptionStorage
    {
        Entity Save(Guid contactId, SubscriptionDto subscription, DBExecutor dbExecutor);
        List<SubscriptionDto> Load(Guid contactId);
        EntityCollection LoadAllMailingsSubscriptionEntity(Guid contactId, Guid channelId, IList<Guid> exceptTypes);
        IList<Guid> LoadAllBulkEmailTypeIds(IList<Guid> exceptTypes);
        Entity CreateSubscriptionEntity(Guid contactId, Guid channelId, Guid statusId, Guid typeId);
        void Save(EntityCollection subscriptions);
        void MoveToSmrSubscription();
    }
}
