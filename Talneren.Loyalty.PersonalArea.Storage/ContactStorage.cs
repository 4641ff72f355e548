/*
 * Looks up loyalty contacts through the shared storage by trying identifiers in a fixed priority:
 * the first external-id pair, the loyalty Guid, the external id string, the card number, then
 * phone and email within a brand. FindContact returns a tracked entity and falls back from an
 * unmatched external id string to phone and email. FindContactId follows the same order on
 * untracked queries, returns only the Guid and has no such fallback. CheckUniqueExternalIds
 * reports whether no stored contact already carries any of the given name and value pairs.
 */
namespace Talneren.Loyalty.PersonalArea.Storage
{
	using Microsoft.EntityFrameworkCore;
	using Microsoft.EntityFrameworkCore.Query;

	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Talneren.Loyalty.PersonalArea.Application;
	using Talneren.Loyalty.PersonalArea.Domain;
	using Talneren.Loyalty.PersonalArea.Domain.Service;

	public class ContactStorage : IContactStorage
	{
		private readonly IStorage _storage;

		public ContactStorage(IStorage storage)
		{
			_storage = storage;
		}

		/// <summary>
		/// Найти контакт.
		/// </summary>
		/// <param name="loyaltyId">Id контакта в системе Loyalty.</param>
		/// <param name="id">Внешний Id контакта.</param>
		/// <param name="cardNumber">Номер карты.</param>
		/// <param name="phone">Телефонный номер.</param>
		/// <param name="email">Email-адрес.</param>
		/// <param name="brand">Бренд.</param>
		/// <param name="externalIds">Список внешних идентификаторов контакта.</param>
		/// <returns></returns>
		public Contact FindContact(Guid loyaltyId, string id, string cardNumber, string phone, string email, Brand brand, Dictionary<string, string> externalIds)
		{
			// The email is converted once, before any branch, so FindByPhoneOrEmail compares
			// stored emails with this converted value.
			email = EmailConverter.ConvertEmail(email);
			if (externalIds != null && externalIds.Count > 0)
			{
				// Only one pair from the dictionary is consulted, and its result, match or null,
				// is returned without trying any other identifier.
				var (name, value) = externalIds.First();
				return _storage.Contact
					.FirstOrDefault(c => c.ExternalIds.Any(e => e.Name == name && e.Value == value));
			}
			if (loyaltyId != Guid.Empty)
			{
				return _storage.Contact
					.FirstOrDefault(c => c.Id == loyaltyId);
			}
			if (!string.IsNullOrEmpty(id))
			{
				var model = _storage.Contact
					.FirstOrDefault(c => c.ExternalId == id);
				// A miss on the external id falls through to the phone and email search, so a
				// caller passing both gets a contact even when the id is unknown.
				return model ??
					FindByPhoneOrEmail(phone, email, brand);
			}
			if (!string.IsNullOrEmpty(cardNumber))
			{
				// A card number miss returns null directly; phone and email are not tried in this
				// branch.
				return FindByCardNumber(cardNumber);
			}
			return FindByPhoneOrEmail(phone, email, brand);
		}

		/// <summary>
		/// Найти контакт по номеру карты.
		/// </summary>
		/// <param name="cardNumber">Номер карты.</param>
		/// <returns></returns>
		private Contact FindByCardNumber(string cardNumber)
		{
			// Include loads the Contact navigation so that ?.Contact is filled; the result is null
			// when no card has this number.
			return _storage.Card
				.Include(c => c.Contact)
				.FirstOrDefault(c => c.Number == cardNumber)
				?.Contact;
		}

		/// <summary>
		/// Возвращает ID контакта, найденного по внешнему ID или другому полю, предоставленному в запросе.
		/// </summary>
		/// <param name="loyaltyId">Id контакта в системе Loyalty.</param>
		/// <param name="id">Внешний Id контакта.</param>
		/// <param name="cardNumber">Номер карты.</param>
		/// <param name="phone">Телефонный номер.</param>
		/// <param name="email">Email-адрес.</param>
		/// <param name="brand">Бренд.</param>
		/// <param name="externalIds">Список внешних идентификаторов контакта.</param>
		/// <returns>Id контакта.</returns>
		public Guid FindContactId(Guid loyaltyId, string id, string cardNumber, string phone, string email, Brand brand, Dictionary<string, string> externalIds)
		{
			var contactQuery = _storage.Contact
				.AsNoTracking();
			// Guid.Empty serves as the not-found result for every branch below.
			var contactId = Guid.Empty;

			if (externalIds != null && externalIds.Count > 0)
			{
				var (name, value) = externalIds.First();
				contactId = contactQuery
					.Where(c => c.ExternalIds.Any(e => e.Name == name && e.Value == value))
					.Select(c => c.Id)
					.FirstOrDefault();
			}
			else if (loyaltyId != Guid.Empty)
			{
				// The given loyalty id is returned as is, without checking that such a contact
				// exists.
				contactId = loyaltyId;
			}
			else if (!string.IsNullOrEmpty(id))
			{
				contactId = contactQuery
					.Where(c => c.ExternalId == id)
					.Select(c => c.Id)
					.FirstOrDefault();
			}
			else if (!string.IsNullOrEmpty(cardNumber))
			{
				contactId = _storage.Card
					.AsNoTracking()
					.Where(c => c.Number == cardNumber)
					.Select(c => c.Contact.Id)
					.FirstOrDefault();
			}
			else if (!string.IsNullOrEmpty(phone))
			{
				// If conversion yields an empty string, nothing is queried and the email is not
				// tried even when present, so the result stays Guid.Empty.
				phone = PhoneConverter.ConvertToUniversalFormat(phone);
				if (phone != string.Empty)
				{
					contactId = contactQuery
						.Where(c => c.Phone == phone && c.Brand.Id == brand.Id)
						.Select(c => c.Id)
						.FirstOrDefault();
					if (contactId == Guid.Empty && !string.IsNullOrEmpty(email))
					{
						// Here the email was not converted up front, so the conversion happens
						// inside the query expression.
						contactId = contactQuery
							.Where(c => c.Email == EmailConverter.ConvertEmail(email) && c.Brand.Id == brand.Id)
							.Select(c => c.Id)
							.FirstOrDefault();
					}
				}
			}
			else if (!string.IsNullOrEmpty(email))
			{
				contactId = contactQuery
					.Where(c => c.Email == EmailConverter.ConvertEmail(email) && c.Brand.Id == brand.Id)
					.Select(c => c.Id)
					.FirstOrDefault();
			}

			return contactId;
		}

		/// <summary>
		/// All stops at the first pair already in use; an empty list yields true, and each pair
		/// costs one query.
		/// </summary>
		public bool CheckUniqueExternalIds(IList<ExternalId> externalIds)
			=> externalIds.All(CheckUniqueExternalId);

		private bool CheckUniqueExternalId(ExternalId externalId)
			=> !_storage.Contact
				.AsNoTracking()
				.Any(c => c.ExternalIds.Any(e => e.Name == externalId.Name && e.Value == externalId.Value));

		/// <summary>
		/// Найти контакт по номеру телефона или email-адресу.
		/// </summary>
		/// <param name="phone">Телефонный номер.</param>
		/// <param name="email">Email-адрес.</param>
		/// <param name="brand">Бренд.</param>
		/// <returns></returns>
		private Contact FindByPhoneOrEmail(string phone, string email, Brand brand)
		{
			Contact model = null;
			// Phone takes priority: email is tried only when the phone converts to a non-empty
			// value and matches nothing, or when no phone is given. The brand must be non-null
			// whenever phone or email is set, since brand.Id is read.
			if (!string.IsNullOrEmpty(phone))
			{
				phone = PhoneConverter.ConvertToUniversalFormat(phone);
				if (phone != string.Empty)
				{
					model = _storage.Contact
						.FirstOrDefault(c => c.Phone == phone && c.Brand.Id == brand.Id);
					if (model == null && !string.IsNullOrEmpty(email))
					{
						model = _storage.Contact
							.FirstOrDefault(c => c.Email == email && c.Brand.Id == brand.Id);
					}
				}
			}
			else if (!string.IsNullOrEmpty(email))
			{
				model = _storage.Contact
					.FirstOrDefault(c => c.Email == email && c.Brand.Id == brand.Id);
			}

			return model;
		}
	}
}
