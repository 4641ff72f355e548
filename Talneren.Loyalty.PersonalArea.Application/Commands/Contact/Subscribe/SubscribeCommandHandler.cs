using System;
using System.Linq;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Service;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;
using System.Collections.Generic;
using IUnitOfWork = Talneren.Common.IUnitOfWork;
using Subscription = Talneren.Loyalty.PersonalArea.Domain.Subscriptions.Subscription;
using ContactSubscriptionsUpdatedEvent = Talneren.Loyalty.IntegrationEvents.Contact.ContactSubscriptionsUpdatedEvent;
using SubscriptionDto = Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionDto;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Subscribe
{
    public class SubscribeCommandHandler : ICommandHandler<SubscribeCommand, Result>
    {
        private readonly IStorage _storage;
        private readonly IContactStorage _contactStorage;
        private readonly IBrandStorage _brandStorage;

        public SubscribeCommandHandler(IStorage storage, IContactStorage contactStorage, IBrandStorage brandStorage)
        {
            _storage = storage;
            _contactStorage = contactStorage;
            _brandStorage = brandStorage;
        }

        /// <summary>
        /// Creates or updates one subscription, keyed by type, channel, source and category. The
        /// event describes only that subscription.
        /// </summary>
        public Result Handle(SubscribeCommand command)
        {
            var email = EmailConverter.ConvertEmail(command.Contact.Email);

            var brand = _brandStorage.GetByCode(command.Contact.BrandCode);
            if (brand == null)
                return Result.Fail("brand_not_found");

            string phone = null;
            if (!string.IsNullOrEmpty(command.Contact.Phone))
                phone = PhoneConverter.ConvertToUniversalFormat(command.Contact.Phone);

            var contact = _contactStorage.FindContact(
                command.Contact.LoyaltyId,
                command.Contact.Id,
                command.Contact.CardNumber,
                phone,
                email,
                brand,
                command.Contact.Ids);
            
            if (contact == null)
                return Result.Fail("contact_not_found");

            SubscriptionType type;

            // An empty Type means the default subscription type. A named type is matched
            // case-insensitively and must exist.
            if (string.IsNullOrEmpty(command.Type))
                type = _storage.SubscriptionType.Find(Constants.DefaultSubscriptionType.Id);
            else
            {
                type = _storage.SubscriptionType.FirstOrDefault(t =>
                    t.Code.ToLower() == command.Type.ToLower());
                if (type == null)
                    return Result.Fail("subscription_type_not_found");
            }

            var subscription = FindSubscription(contact, type, command.Channel, command.Source, command.Category);
            if (subscription != null)
            {
                // Setting a status here clears any reason recorded by an earlier unsubscribe.
                subscription.Status = command.Status;
                subscription.Reason = null;
            }
            else
            {
                subscription = new Subscription(command.Channel, command.Status, command.Category, command.Source,
                    type);
                AddSubscription(contact, subscription);
            }

            var @event = CreateEvent(contact, subscription);
            _storage.SaveEvent("ContactSubscriptionsUpdated", @event);

            _storage.SaveChanges();
            return Result.Success();
        }

        private void AddSubscription(Domain.Contact contact, Subscription subscription)
        {
            // A loaded contact may have a null Subscriptions list, so the list is created on first
            // add.
            contact.Subscriptions ??= new List<Subscription>(1);
            contact.Subscriptions.Add(subscription);
        }

        /// <summary>
        /// Source and category are compared by exact equality. Null and empty are therefore
        /// different keys, and a different case creates a separate subscription.
        /// </summary>
        private Subscription FindSubscription(Domain.Contact contact, SubscriptionType type, Channel channel, string source,
            string category)
        {
            var subscriptions = contact.Subscriptions;
            if (subscriptions == null)
                return null;

            return subscriptions.FirstOrDefault(s =>
                s.TypeId == type.Id
                && s.Channel == channel
                && s.Source == source
                && s.Category == category);
        }

        /// <summary>
        /// The event carries only the changed subscription, not the contact's full list.
        /// </summary>
        private ContactSubscriptionsUpdatedEvent CreateEvent(Domain.Contact contact, Subscription subscription)
        {
            return new ContactSubscriptionsUpdatedEvent
            {
                RecordId = contact.Id,
                ContactId = contact.Id,
                Subscriptions = new()
                {
                    new SubscriptionDto()
                    {
                        Id = subscription.Id,
                        Channel = (Talneren.Loyalty.IntegrationEvents.Contact.Channel)subscription.Channel,
                        Status = (Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionStatus)subscription.Status,
                        TypeId = subscription.TypeId,
                        Category = subscription.Category,
                        Source = subscription.Source,
                        UnsubscribeReasonId = subscription.Reason?.Id
                    }
                }
            };
        }
    }
}
