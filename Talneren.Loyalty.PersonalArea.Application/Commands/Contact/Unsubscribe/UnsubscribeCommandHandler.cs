/*
 * Marks a contact as unsubscribed from one subscription, which is identified by type, channel,
 * source and category, and records a ContactSubscriptionsUpdated event. Handle normalises the
 * email and phone, then resolves the brand, the contact and the subscription type, and fails with
 * an error code when any of them is missing. It then updates a matching subscription or adds a new
 * one with Unsubscribed status. CreateEvent builds the event from that single subscription, and
 * one SaveChanges runs after the event is passed to SaveEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Common.CQRS;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Service;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;
using SubscriptionStatus = Talneren.Loyalty.PersonalArea.Domain.Subscriptions.SubscriptionStatus;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Unsubscribe
{
    public class UnsubscribeCommandHandler : ICommandHandler<UnsubscribeCommand, Result>
    {
        private readonly IStorage _storage;
        private readonly IContactStorage _contactStorage;
        private readonly IBrandStorage _brandStorage;

        public UnsubscribeCommandHandler(IStorage storage, IContactStorage contactStorage,
                                         IBrandStorage brandStorage)
        {
            _storage = storage;
            _contactStorage = contactStorage;
            _brandStorage = brandStorage;
        }

        /// <summary>
        /// Error codes are checked in this order: brand_not_found, contact_not_found,
        /// subscription_type_not_found. Nothing is saved on any of these paths.
        /// </summary>
        public Result Handle(UnsubscribeCommand command)
        {
            // Приводим email к нормальвиму виду (с маленькой буквы)
            var email = EmailConverter.ConvertEmail(command.Contact.Email);

            // Ищем бренд
            var brand = _brandStorage.GetByCode(command.Contact.BrandCode);
            if (brand == null)
            {
                return Result.Fail("brand_not_found");
            }

            // An empty phone stays null instead of being converted, so FindContact receives null
            // for it.
            string phone = null;
            if (!string.IsNullOrEmpty(command.Contact.Phone))
            {
                phone = PhoneConverter.ConvertToUniversalFormat(command.Contact.Phone);
            }

            // Ищем клиента
            var contact = _contactStorage.FindContact(command.Contact.LoyaltyId, command.Contact.Id, command.Contact.CardNumber, phone, email, brand, command.Contact.Ids);
            if (contact == null)
            {
                return Result.Fail("contact_not_found");
            }

            Domain.Subscriptions.SubscriptionType type;
            // With no type given, the default subscription type is used. Otherwise the code is
            // matched case-insensitively, so "Daily" finds the type whose code is "daily".
            if (string.IsNullOrEmpty(command.Type))
            {
                type = _storage.SubscriptionType.Find(Constants.DefaultSubscriptionType.Id);
            }
            else
            {
                // Проверяем тип
                type = _storage.SubscriptionType.FirstOrDefault(t => t.Code.ToLower() == command.Type.ToLower());
                if (type == null)
                {
                    return Result.Fail("subscription_type_not_found");
                }
            }

            // Ищем существующую подписку
            var subscription = FindSubscription(contact, type, command.Channel, command.Source,
                                                command.Category);

            Domain.Subscriptions.UnsubscribeReason reason = null;
            // The reason code is matched case-sensitively, and an unknown code gives a null reason
            // rather than an error.
            if (!string.IsNullOrEmpty(command.Reason))
            {
                reason = _storage.UnsubscribeReason.FirstOrDefault(r => r.Code == command.Reason);
            }

            // An existing subscription keeps its other fields and only its status and reason
            // change, so a null reason clears any earlier one.
            if (subscription != null)
            {
                // Если есть - меняем статус на Unsubscribe
                subscription.Status = SubscriptionStatus.Unsubscribed;
                subscription.Reason = reason;
            }
            else
            {
                // Если ее нет, то создаем новую со статусом Unsubscribe
                subscription = new Domain.Subscriptions.Subscription(command.Channel,
                                                                     SubscriptionStatus.Unsubscribed, command.Category,
                                                                     command.Source, type, reason);

                contact.Subscriptions.Add(subscription);
            }

            // Добавляем событие на транспортный сервер
            ContactSubscriptionsUpdatedEvent @event = CreateEvent(contact, subscription);

            // Сохраняем событие в очередь обработки событий
            _storage.SaveEvent("ContactSubscriptionsUpdated", @event);

            // Runs once, after both the subscription change and SaveEvent, so each command makes a
            // single save.
            _storage.SaveChanges();

            return Result.Success();
        }

        /// <summary>
        /// All four keys must match exactly, so a different source or category (including null
        /// against a value) gives no match and a new subscription is created. A null Subscriptions
        /// collection also yields null.
        /// </summary>
        private Domain.Subscriptions.Subscription FindSubscription(Domain.Contact contact, Domain.Subscriptions.SubscriptionType type,
                                                                   Domain.Channel channel, string source,
                                                                   string category) =>
            contact.Subscriptions?.FirstOrDefault(s => s.TypeId == type.Id && s.Channel == channel && s.Source == source
                                                      && s.Category == category);

        /// <summary>
        /// RecordId and ContactId are both set to the contact id, and the list holds only the
        /// subscription touched by this command. The enum casts map by underlying numeric value, so
        /// the domain and integration enums must keep matching values.
        /// </summary>
        private ContactSubscriptionsUpdatedEvent CreateEvent(Domain.Contact contact, Domain.Subscriptions.Subscription subscription)
        {
            var @event = new ContactSubscriptionsUpdatedEvent();
            @event.RecordId = contact.Id;
            @event.ContactId = contact.Id;
            @event.Subscriptions = new List<Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionDto>
            {
                new()
                {
                    Id = subscription.Id,
                    Channel = (Talneren.Loyalty.IntegrationEvents.Contact.Channel)subscription.Channel,
                    Status = (Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionStatus)subscription.Status,
                    TypeId = subscription.TypeId,
                    Category = subscription.Category,
                    Source = subscription.Source,
                    UnsubscribeReasonId = subscription.Reason?.Id
                }
            };

            return @event;
        }
    }
}
