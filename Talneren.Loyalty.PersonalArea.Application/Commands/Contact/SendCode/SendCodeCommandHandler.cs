/*
 * Sends a confirmation code to a contact's phone by SMS or push, creating the contact when no
 * match is found and a phone is given. Handle resolves the brand, calls FindOrCreateContact and
 * picks the target phone. It records a ContactCreated event only when a contact was created, and
 * then SendCode stores a new random code on the contact and records the send event. SaveChanges
 * runs once at the end, and every failure returns before it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talneren.Common.CQRS;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.IntegrationEvents.Push;
using Talneren.Loyalty.IntegrationEvents.Sms;
using Talneren.Loyalty.PersonalArea.Application.Services.GenerateNumberService;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Service;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.SendCode
{
	public class SendCodeCommandHandler : ICommandHandler<SendCodeCommand, Result>
	{
		private readonly IStorage _storage;
		private readonly IContactStorage _contactStorage;
		private readonly IBrandStorage _brandStorage;
		private readonly IGenerateNumberService _generateNumberService;
		
		public SendCodeCommandHandler(IStorage storage, IContactStorage contactStorage, IBrandStorage brandStorage,
			IGenerateNumberService generateNumberService)
		{
			_storage = storage;
			_contactStorage = contactStorage;
			_brandStorage = brandStorage;
			_generateNumberService = generateNumberService;
		}

		public Result Handle(SendCodeCommand command)
		{
			var brand = _brandStorage.GetByCode(command.Contact.BrandCode);
			if (brand == null)
			{
				return Result.Fail("brand_not_found");
			}

			var findOrCreateResult = FindOrCreateContact(command.Contact.LoyaltyId, command.Contact.Id,
				command.Contact.CardNumber,
				command.Contact.Phone, command.Contact.Email,
				brand, command.Contact.Ids);
			if (!findOrCreateResult.IsSuccess)
				return Result.Fail(findOrCreateResult.ErrorCode);

			//Когда указывают loyaltyId в такую ветку мы заранее телефон не получим, а по loyaltyId нельзя не искать
			//и по другому создавать, поэтому Phone нужно брать только после выполнения метода FindOrCreateContact
			var mobilePhone = findOrCreateResult.Value.Contact.Phone;
			// When the contact was identified by Loyalty id, id or card number and a phone was
			// also sent, the converted sent phone replaces the stored one as the target. A contact
			// found any other way is texted at its stored phone.
			if ((command.Contact.LoyaltyId != Guid.Empty || !string.IsNullOrEmpty(command.Contact.Id) ||
			     !string.IsNullOrEmpty(command.Contact.CardNumber)) && !String.IsNullOrEmpty(command.Contact.Phone))
			{
				mobilePhone = PhoneConverter.ConvertToUniversalFormat(command.Contact.Phone);
			}

			// For example, a contact found by card number with no stored phone and none sent fails
			// here.
			if (String.IsNullOrEmpty(mobilePhone))
			{
				return Result.Fail("contact_phone_is_empty");
			}

			// This event exists only when FindOrCreateContact created the contact.
			if (findOrCreateResult.Value.ContactCreatedEvent != null)
			{
				_storage.SaveEvent("ContactCreated", findOrCreateResult.Value.ContactCreatedEvent);
			}

			SendCode(command, mobilePhone, findOrCreateResult.Value.Contact, brand);
			_storage.SaveChanges();
			return Result.Success();
		}

		private void SendCode(SendCodeCommand command, string mobilePhone, Domain.Contact contact,
			Domain.Brand brand)
		{
			string code;
			
			// The code is stored on the contact before the channel switch, so it is saved even for
			// a channel with no case below, where no message event is recorded.
			code = _generateNumberService.GenerateRandomNumber();
			contact.Code = code;
		
			switch (command.Channel)
			{
				case Domain.Channel.Sms:
					var eventData = new NeedSendSmsEvent
					{
						MobilePhone = mobilePhone, 
						FromName = GetFromName(command.From, brand), 
						Text = GetSmsText(code, brand)
					};
					
					_storage.SaveEvent("NeedSendSms", eventData);
					break;
				// The push text reuses the brand's SMS template.
				case Domain.Channel.Push:
					var eventDataPush = new NeedSendPushEvent
					{
						Type = "SERVICE", 
						MobilePhone = mobilePhone, 
						Caption = "Код подтверждения",
						Text = GetSmsText(code, brand)
					};
					_storage.SaveEvent("NeedSendPush", eventDataPush);
					break;
			}
		}

		/// <summary>
		/// [#Code#] becomes the code and [#DateTime#] becomes the server's local time as
		/// hours:minutes day.month.year.
		/// </summary>
		private string GetSmsText(string code, Domain.Brand brand)
		{
			var template = new StringBuilder(brand.SmsTemplate);
			template.Replace("[#Code#]", code);
			template.Replace("[#DateTime#]", DateTime.Now.ToString("HH:mm dd.MM.yyyy"));
			return template.ToString();
		}

		private string GetFromName(string commandName, Brand brand)
		{
			// A sender name in the command overrides the brand's SMS sender name.
			return !String.IsNullOrEmpty(commandName) ? commandName : brand.SmsSenderName;
		}

		/// <summary>
		/// ContactCreatedEvent stays null when an existing contact was found.
		/// </summary>
		private struct FindOrCreateContactResult
		{
			public Domain.Contact Contact { get; set; }
			public ContactCreatedEvent ContactCreatedEvent { get; set; }
		}

		/// <summary>
		/// Normalises the email and phone, then looks the contact up. A miss with a Loyalty id or
		/// id is an error, because those must point at an existing contact. A miss otherwise, for
		/// example by card number or email, creates a contact when a phone was given and fails when
		/// it was not.
		/// </summary>
		private Result<FindOrCreateContactResult> FindOrCreateContact(Guid loyaltyId, string id, string cardNumber, string phone, string email,
			Talneren.Loyalty.PersonalArea.Domain.Brand brand, Dictionary<string, string> ids)
		{
			email = EmailConverter.ConvertEmail(email);
			var phoneIsEmpty = String.IsNullOrEmpty(phone);
			if (!phoneIsEmpty)
			{
				phone = PhoneConverter.ConvertToUniversalFormat(phone);
			}

			Domain.Contact contact = _contactStorage.FindContact(loyaltyId,id, cardNumber, phone, email, brand, ids);
			if (contact == null)
			{
				if (loyaltyId != Guid.Empty)
				{
					//Если получили loyaltyId, но не нашли по нему, значит он неверный, ошибка
					return Result<FindOrCreateContactResult>.Fail("contact_not_found");
				}
				if (!string.IsNullOrEmpty(id))
				{
					//Для совместимости со старым 2.3 фронтом оставил эту обработку
					//Если получили id , но не нашли по нему, значит он неверный, ошибка
					return Result<FindOrCreateContactResult>.Fail("contact_not_found");
				}
			}

			if (contact != null)
			{
				var findOrCreateResult = new FindOrCreateContactResult
				{
					Contact = contact
				};
				return Result<FindOrCreateContactResult>.Success(findOrCreateResult);
			}

			if (phoneIsEmpty)
			{
				return Result<FindOrCreateContactResult>.Fail("contact_not_found");
			}
				
			// The new contact gets a fresh id, an empty name and address, the brand, no
			// subscriptions and a UTC registration time. It is added to storage here and saved by
			// Handle's SaveChanges.
			contact = new Domain.Contact(Guid.NewGuid(), null, new Name(null, null, null), email, phone,
				new ContactAddress(null, null, null), brand, null, new List<Subscription>(), null, DateTime.UtcNow);
			_storage.Contact.Add(contact);
			var resultFindOrCreate = new FindOrCreateContactResult
			{
				Contact = contact
			};

			resultFindOrCreate.ContactCreatedEvent = CreateEvent(contact);
			return Result<FindOrCreateContactResult>.Success(resultFindOrCreate);
		}

		/// <summary>
		/// Unlike the update event, Subscriptions is an empty list rather than null, and
		/// RegistrationShopId is Guid.Empty when there is no registration place.
		/// </summary>
		private static ContactCreatedEvent CreateEvent(Domain.Contact contact)
		{
			var eventData = new ContactCreatedEvent
			{
				RecordId = contact.Id, ContactId = contact.Id, ExternalId = contact.ExternalId,
				Email = contact.Email, FirstName = contact.Name.FirstName, Surname = contact.Name.Surname,
				MiddleName = contact.Name.MiddleName, Name = contact.Name.ToString(), Birthday = contact.Birthday,
				City = contact.Address.City, Address = contact.Address.Address, Phone = contact.Phone,
				Gender = (Talneren.Loyalty.IntegrationEvents.Contact.Gender?)contact.Gender,
				RegistrationDate = contact.RegistrationDate, Country = contact.Address.Country,
				Subscriptions = new List<Talneren.Loyalty.IntegrationEvents.Contact.SubscriptionDto>(), CustomFields = contact.CustomFields,
				RegistrationShopId = contact.RegistrationPlace?.Id ?? Guid.Empty
			};
			return eventData;
		}
	}
}
