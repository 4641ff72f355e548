/*
 * Applies a partial update to an existing contact and records a ContactUpdated event. Handle
 * normalises the email and phone and rejects blacklisted values. It then resolves the brand and
 * the contact and checks that the new phone and email are not used by another contact of that
 * brand. After that it merges the remaining fields through the Update helpers. Each failure
 * returns an error code before SaveChanges is reached, and most fields left null or empty keep
 * their stored values.
 */
using System.Collections.Generic;
using System.Linq;
using Talneren.Common.CQRS;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Service;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Edit
{
	public class EditCommandHandler : ICommandHandler<EditCommand, Result>
	{
		private readonly IStorage _storage;
		private readonly IContactStorage _contactStorage;
		private readonly IBrandStorage _brandStorage;

		public EditCommandHandler(IStorage storage, IContactStorage contactStorage, IBrandStorage brandStorage)
		{
			_storage = storage;
			_contactStorage = contactStorage;
			_brandStorage = brandStorage;
		}
		
		public Result Handle(EditCommand command)
		{
			// The email is always passed to the converter, but the phone is converted only when
			// present. An empty phone therefore stays null, and the blacklist and uniqueness
			// checks skip it.
			string email = EmailConverter.ConvertEmail(command.Contact.Email);
			string phone = null;
			if (!string.IsNullOrEmpty(command.Contact.Phone))
			{
				phone = PhoneConverter.ConvertToUniversalFormat(command.Contact.Phone);
			}

			bool emailInBlackList = IsEmailInBlackList(email);
			bool phoneInBlackList = IsPhoneInBlackList(phone);
			// The combined check comes first, so a request with both values blacklisted reports
			// both rather than only the email.
			if (emailInBlackList && phoneInBlackList)
			{
				return Result.Fail("phone_and_email_in_blacklist");
			}
			if (emailInBlackList)
			{
				return Result.Fail("email_in_blacklist");
			}
			if (phoneInBlackList)
			{
				return Result.Fail("phone_in_blacklist");
			}

			Brand brand = _brandStorage.GetByCode(command.Contact.BrandCode);
			if (brand == null)
			{
				return Result.Fail("brand_not_found");
			}
			
			// All supplied identifiers go to the lookup together with the normalised phone, the
			// email and the brand; FindContact decides which identifier matches.
			Domain.Contact contact = _contactStorage.FindContact(command.Contact.LoyaltyId, command.Contact.Id, command.Contact.CardNumber,
				phone, email, brand, command.Contact.Ids);
			if (contact == null)
			{
				return Result.Fail("contact_not_found");
			}

			if (phone != null)
			{
				var contactId = contact.Id;
				// Uniqueness is checked per brand and excludes this contact, so resending the
				// contact's own phone passes.
				if (!CheckPhoneExist(phone, contactId, brand.Id))
				{
					contact.Phone = phone;
				}
				else
				{
					return Result.Fail("phone_is_already_exist");
				}
			}
				
			if (!string.IsNullOrEmpty(email))
			{
				var contactId = contact.Id;
				if (!CheckEmailExist(email, contactId, brand.Id))
				{
					contact.Email = email;
				}
				else
				{
					return Result.Fail("email_is_already_exist");
				}
			}

			// An empty shop code keeps the current registration place, while an unknown code fails
			// the whole edit.
			if (!string.IsNullOrEmpty(command.ShopCode))
			{
				var shopByCode = GetShop(command.ShopCode);
				if (shopByCode == null)
				{
					return Result.Fail("shop_not_found");
				}

				contact.RegistrationPlace = shopByCode;
			}

			UpdateName(contact, command.Contact);
			UpdateAddress(contact, command.Contact);
			// A null list leaves subscriptions untouched and makes the event carry none. An empty
			// list still counts as an update, so the event sends the full current list.
			var subscriptionsUpdated = command.Contact.Subscriptions != null;
			if (subscriptionsUpdated)
			{
				UpdateSubscriptions(contact, command.Contact.Subscriptions);
			}
			// Birthday and gender can only be overwritten, not cleared, because null here means
			// the value was not sent.
			if (command.Contact.Birthday != null)
			{
				contact.Birthday = command.Contact.Birthday;
			}
			if (command.Contact.Gender != null)
			{
				contact.Gender = (Domain.Gender?)command.Contact.Gender;
			}
			UpdateCustomFields(contact, command.Contact.CustomFields);

			var eventData = CreateEvent(contact, subscriptionsUpdated);
			
			// The event is built from the contact after every change is applied, and SaveChanges
			// runs last.
			_storage.SaveEvent("ContactUpdated", eventData);
			_storage.SaveChanges();

			return Result.Success();
		}

		private Shop GetShop(string shopCode)
		{
			return _storage.Shop.FirstOrDefault(s => s.Code == shopCode);
		}

		private bool IsPhoneInBlackList(string phone)
		{
			if (string.IsNullOrEmpty(phone))
			{
				return false;
			}

			return _storage.PhoneBlackList.Any(i => i.Phone == phone);
		}

		private bool IsEmailInBlackList(string email)
		{
			if (string.IsNullOrEmpty(email))
			{
				return false;
			}

			return _storage.EmailBlackList.Any(i => i.Email == email);
		}

		private bool CheckPhoneExist(string phone, System.Guid contactId, System.Guid brandId)
		{
			return _storage.Contact.Any(c => c.Phone == phone && c.Brand.Id == brandId && c.Id != contactId);
		}
		
		private bool CheckEmailExist(string email, System.Guid contactId, System.Guid brandId)
		{
			return _storage.Contact.Any(c => c.Email == email && c.Brand.Id == brandId && c.Id != contactId);
		}
		
		/// <summary>
		/// Upserts each requested subscription. An empty type means the default type, and a named
		/// type is matched case-insensitively by code and skipped if unknown. An existing
		/// subscription is matched on type, channel, source and category and gets the new status
		/// and reason; otherwise a new subscription is added.
		/// </summary>
		private void UpdateSubscriptions(Domain.Contact contact, List<Application.SharedDto.SubscriptionDto> subscriptions)
		{
			if (subscriptions != null)
			{
				foreach (var subscription in subscriptions)
				{
					Domain.Subscriptions.SubscriptionType type;
					if (string.IsNullOrEmpty(subscription.Type ))
					{
						type = _storage.SubscriptionType.Find(Constants.DefaultSubscriptionType.Id);
					}
					else
					{
						type = _storage.SubscriptionType.FirstOrDefault(t => 
							t.Code.ToLower() == subscription.Type.ToLower());
						
						if (type == null)
						{
							//Если тип не определен, то пропускаем подписку
							continue;
						}
					}
					
					var contactSubscription = contact.Subscriptions
							.FirstOrDefault(s =>
								s.TypeId == type.Id
								&& s.Channel == subscription.Channel
								&& s.Source == subscription.Source
								&& s.Category == subscription.Category);

					Domain.Subscriptions.UnsubscribeReason unsubscribeReasonData = null;
					// The reason becomes null when no code is sent or the code is unknown, so
					// changing a status also drops any earlier reason.
					if (!string.IsNullOrEmpty(subscription.Reason))
					{
						unsubscribeReasonData =
							_storage.UnsubscribeReason.FirstOrDefault(r => r.Code == subscription.Reason);
					}

					if (contactSubscription != null)
					{
						contactSubscription.Status = subscription.Status;
						contactSubscription.Reason = unsubscribeReasonData;
					}
					else
					{
						contact.Subscriptions.Add(new Domain.Subscriptions.Subscription(subscription.Channel, subscription.Status,
							subscription.Category, subscription.Source, type,
							unsubscribeReasonData));
					}
				}
			}
		}

		/// <summary>
		/// Merges rather than replaces: keys from the request win, and stored keys missing from it
		/// are copied in. For stored {a:1, b:2} and new {b:3}, the result is {b:3, a:1}. A null
		/// argument leaves the fields as they are; otherwise the request's own dictionary is
		/// modified and becomes the contact's.
		/// </summary>
		private static void UpdateCustomFields(Domain.Contact contact, Dictionary<string, object> newCustomFields)
		{
			if (newCustomFields != null)
			{
				if (contact.CustomFields != null)
				{
					foreach (var (key, value) in contact.CustomFields)
					{
						if (!newCustomFields.ContainsKey(key))
						{
							//Заполняем поля, которые выводить перед обновлением
							newCustomFields[key] = value;
						}
					}
				}

				contact.CustomFields = newCustomFields;
			}
		}

		/// <summary>
		/// Only null keeps a stored part, so an empty string overwrites it, unlike in UpdateName. A
		/// new ContactAddress is always assigned.
		/// </summary>
		private void UpdateAddress(Domain.Contact contact, EditContactDto commandContact)
		{
			string addressValue = contact.Address.Address;
			string cityValue = contact.Address.City;
			string countryValue = contact.Address.Country;
			if (commandContact.Address != null)
			{
				addressValue = commandContact.Address;
			}
			if (commandContact.City != null)
			{
				cityValue = commandContact.City;
			}
			if (commandContact.Country != null)
			{
				countryValue = commandContact.Country;
			}

			contact.Address = new ContactAddress(countryValue, cityValue, addressValue);
		}

		/// <summary>
		/// Null or empty parts keep the stored values, so a name part cannot be cleared through
		/// this command.
		/// </summary>
		private void UpdateName(Domain.Contact contact, EditContactDto commandContact)
		{
			string firstNameValue = contact.Name.FirstName;
			string surnameValue = contact.Name.Surname;
			string middleNameValue = contact.Name.MiddleName;
			if (!string.IsNullOrEmpty(commandContact.FirstName))
			{
				firstNameValue = commandContact.FirstName;
			}
			if (!string.IsNullOrEmpty(commandContact.Surname))
			{
				surnameValue = commandContact.Surname;
			}
			if (!string.IsNullOrEmpty(commandContact.MiddleName))
			{
				middleNameValue = commandContact.MiddleName;
			}

			contact.Name = new Name(firstNameValue, surnameValue, middleNameValue);
		}
		
		/// <summary>
		/// RegistrationShopId falls back to Guid.Empty when there is no registration place, and
		/// Subscriptions stays null unless the request sent a list.
		/// </summary>
		private ContactUpdatedEvent CreateEvent(Domain.Contact contact, bool subscriptionsUpdated = false)
		{
			var eventData = new ContactUpdatedEvent
			{
				RecordId = contact.Id, ContactId = contact.Id, ExternalId = contact.ExternalId,
				Email = contact.Email, FirstName = contact.Name.FirstName, Surname = contact.Name.Surname,
				MiddleName = contact.Name.MiddleName, Name = contact.Name.ToString(), Birthday = contact.Birthday,
				City = contact.Address.City, Address = contact.Address.Address, Phone = contact.Phone,
				Gender = (Talneren.Loyalty.IntegrationEvents.Contact.Gender?) contact.Gender, 
				Country = contact.Address.Country,
				CustomFields = contact.CustomFields,
				RegistrationShopId = contact.RegistrationPlace?.Id ?? System.Guid.Empty,
				Subscriptions = !subscriptionsUpdated ? (List<Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionDto>)null : contact.Subscriptions
					.Select(s => new Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionDto
					{
						Id = s.Id,
						Channel = (Talneren.Loyalty.IntegrationEvents.Contact.Channel)s.Channel,
						Status = (Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionStatus)s.Status,
						TypeId = s.TypeId,
						Category = s.Category,
						Source = s.Source,
						UnsubscribeReasonId = s.Reason?.Id
					}).ToList()
			};
			return eventData;
		}
	}
}
