/*
 * Sets one status on a contact's subscriptions to every mailing type of a channel, apart from the
 * excluded types. Existing subscription entities are updated in place, and types with no
 * subscription get new entities from ISubscriptionStorage. Everything changed is saved in one Save
 * call.
 */
using System;
using System.Collections.Generic;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.Subscription
{
    public class SubscriptionService : ISubscriptionService
    {
        private readonly ISubscriptionStorage _subscriptionStorage;

        public SubscriptionService(ISubscriptionStorage subscriptionStorage)
        {
            _subscriptionStorage = subscriptionStorage;
        }

        /// <summary>
        /// Example: types A, B and C, target Subscribed, with A already Subscribed and B
        /// Unsubscribed. A is dropped from the list, B is changed, C gets a new entity, and only B
        /// and C are saved.
        /// </summary>
        public void SetSubscribeStatusToAllMailings(Guid contactId, Guid channelId, Guid statusId,
            IList<Guid> exceptTypes)
        {
            var allSubscriptions = _subscriptionStorage.LoadAllMailingsSubscriptionEntity(contactId, channelId, exceptTypes);
            var allIds = _subscriptionStorage.LoadAllBulkEmailTypeIds(exceptTypes);
            if (allSubscriptions.Count > 0)
            {
                string statusColumnName;
                string typeColumnName;
                // Email subscriptions use the BulkEmail column names and other channels use the
                // Smr ones. Value names are taken from the first entity's schema, so all loaded
                // entities must share it.
                if (channelId == Constants.SubscriptionChannel.Email)
                {
                    statusColumnName = "BulkEmailSubsStatus";
                    typeColumnName = "BulkEmailType";
                }
                else
                {
                    statusColumnName = "SmrStatus";
                    typeColumnName = "SmrType";
                }

                var statusNameValue = allSubscriptions[0].Schema.Columns.FindByName(statusColumnName)
                    .ColumnValueName;
                var typeNameValue = allSubscriptions[0].Schema.Columns.FindByName(typeColumnName)
                    .ColumnValueName;
                var i = 0;
                while (i < allSubscriptions.Count)
                {
                    var subscription = allSubscriptions[i];
                    // An entity already at the target status is removed so Save does not touch it.
                    // i stays put because the next entity has shifted into slot i.
                    if (subscription.GetTypedColumnValue<Guid>(statusNameValue) == statusId)
                    {
                        allSubscriptions.Remove(subscription);
                    }
                    else
                    {
                        subscription.SetColumnValue(statusNameValue, statusId);
                        i++;
                    }

                    // Runs for removed and updated entities alike, so no type that already has a
                    // subscription gets a second one below.
                    allIds.Remove(subscription.GetTypedColumnValue<Guid>(typeNameValue));
                }
            }

            foreach (var typeId in allIds)
            {
                allSubscriptions.Add(_subscriptionStorage.CreateSubscriptionEntity(contactId, channelId, statusId, typeId));
            }
            
            _subscriptionStorage.Save(allSubscriptions);
        }
    }
}
