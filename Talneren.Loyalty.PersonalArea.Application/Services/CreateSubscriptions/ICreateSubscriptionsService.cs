/*
 * Turns incoming subscription DTOs into domain Subscription objects. The card handler calls it
 * only when it must create a new contact.
 */
using System.Collections.Generic;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;

namespace Talneren.Loyalty.PersonalArea.Application.Services.CreateSubscriptions
{
    public interface ICreateSubscriptionsService
    {
        IList<Subscription> CreateSubscriptions(List<SubscriptionDto> subscriptions);
    }
}
