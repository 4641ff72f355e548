/*
 * Turns incoming subscription DTOs into Subscription domain objects, resolving the subscription
 * type and an optional unsubscribe reason from storage for each item; a null list gives an empty
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using static Talneren.Loyalty.PersonalArea.Application.Constants;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;

namespace Talneren.Loyalty.PersonalArea.Application.Services.CreateSubscriptions
{
	public class CreateSubscriptionsService : ICreateSubscriptionsService
	{
		private readonly IStorage _storage;

		public CreateSubscriptionsService(IStorage storage)
		{
			_storage = storage;
		}
        
		public IList<Subscription> CreateSubscriptions(List<SubscriptionDto> subscriptions)
		{
			if (subscriptions == null)
			{
				return new List<Subscription>();
			}

			return subscriptions
				.Select(s =>
				{
					UnsubscribeReason unsubscribeReason = null;
					if (!string.IsNullOrEmpty(s.Reason))
					{
						// A reason code with no match leaves the reason null, and the subscription
						// is still created.
						unsubscribeReason = _storage.UnsubscribeReason.FirstOrDefault(r => r.Code == s.Reason);
					}

					SubscriptionType type;
					if (string.IsNullOrEmpty(s.Type))
					{
						// An empty type uses the default type, looked up by key.
						type = _storage.SubscriptionType.Find(Constants.DefaultSubscriptionType.Id);
					}
					else
					{
						// Codes are compared case-insensitively; an unknown type drops the item
						// from the result without error.
						type = _storage.SubscriptionType.FirstOrDefault(t => t.Code.ToLower() == s.Type.ToLower());
						if (type == null)
						{
							return null;
						}
					}

					return new Subscription(s.Channel, s.Status, s.Category, s.Source, type, unsubscribeReason);
				})
				.Where(s => s != null)
				.ToList();
		}
    }
}
