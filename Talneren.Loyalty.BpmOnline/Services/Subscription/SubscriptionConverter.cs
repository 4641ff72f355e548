/*
 * Translates subscription channels and statuses between the integration enums and the lookup id
 * constants, in both directions. The enum-to-id methods return Guid.Empty for any value without a
 * case. The id-to-enum methods return null for an id that matches none of the constants, so
 * callers can tell unmapped input apart.
 */
using System;
using Talneren.Loyalty.IntegrationEvents.Contact;

namespace Talneren.Loyalty.BpmOnline.Services.Subscription
{
    internal class SubscriptionConverter : ISubscriptionConverter
    {
        /// <summary>
        /// Any Channel value without a case leaves channelId at Guid.Empty.
        /// </summary>
        public Guid ConvertToId(Channel channel)
        {
            var channelId = Guid.Empty;
            switch (channel)
            {
                case Channel.Email:
                    channelId = Constants.SubscriptionChannel.Email;
                    break;
                case Channel.Push:
                    channelId = Constants.SubscriptionChannel.Push;
                    break;
                case Channel.Sms:
                    channelId = Constants.SubscriptionChannel.Sms;
                    break;
                case Channel.Viber:
                    channelId = Constants.SubscriptionChannel.Viber;
                    break;
                case Channel.Telegram:
                    channelId = Constants.SubscriptionChannel.Telegram;
                    break;
            }

            return channelId;
        }

        /// <summary>
        /// Statuses use the BulkEmailSubsStatus constants whatever the channel; an unmatched value
        /// returns Guid.Empty.
        /// </summary>
        public Guid ConvertToId(SubscriptionStatus status)
        {
            var statusId = Guid.Empty;
            switch (status)
            {
                case SubscriptionStatus.Subscribed:
                    statusId = Constants.BulkEmailSubsStatus.Subscribed;
                    break;
                case SubscriptionStatus.NeedConfirmation:
                    statusId = Constants.BulkEmailSubsStatus.NeedConfirmation;
                    break;
                case SubscriptionStatus.Unsubscribed:
                    statusId = Constants.BulkEmailSubsStatus.Unsubscribed;
                    break;
            }

            return statusId;
        }

        /// <summary>
        /// Compares the id against each channel constant in turn; an id matching none of the five
        /// gives null.
        /// </summary>
        public Channel? ConvertToChannel(Guid id)
        {
            if (id == Constants.SubscriptionChannel.Email)
            {
                return Channel.Email;
            }

            if (id == Constants.SubscriptionChannel.Sms)
            {
                return Channel.Sms;
            }

            if (id == Constants.SubscriptionChannel.Push)
            {
                return Channel.Push;
            }

            if (id == Constants.SubscriptionChannel.Viber)
            {
                return Channel.Viber;
            }

            if (id == Constants.SubscriptionChannel.Telegram)
            {
                return Channel.Telegram;
            }

            return null;
        }

        /// <summary>
        /// Inverse of ConvertToId(SubscriptionStatus); an id matching none of the three status
        /// constants gives null.
        /// </summary>
        public SubscriptionStatus? ConvertToStatus(Guid id)
        {
            if (id == Constants.BulkEmailSubsStatus.Subscribed)
            {
                return SubscriptionStatus.Subscribed;
            }

            if (id == Constants.BulkEmailSubsStatus.NeedConfirmation)
            {
                return SubscriptionStatus.NeedConfirmation;
            }

            if (id == Constants.BulkEmailSubsStatus.Unsubscribed)
            {
                return SubscriptionStatus.Unsubscribed;
            }

            return null;
        }
    }
}
