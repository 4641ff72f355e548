/*
 * Checks whether a contact request names at least one identifier, using the same rule for
 * EditContactDto and ContactIdsDto.
 */
using System;
using Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Edit;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;

namespace Talneren.Loyalty.PersonalArea.Application.Services
{
	public static class IdentityContactService
	{
		public static bool IdentifiersIsFilled(EditContactDto contact)
		{
			// Returns false only when Id, CardNumber, Phone and Email are empty, LoyaltyId is
			// Guid.Empty and Ids is null or empty; an Ids entry counts even with a blank value.
			if (string.IsNullOrEmpty(contact.Id) &&
			    contact.LoyaltyId == Guid.Empty &&
			    string.IsNullOrEmpty(contact.CardNumber) &&
			    string.IsNullOrEmpty(contact.Phone) &&
			    string.IsNullOrEmpty(contact.Email))
			{
				if (contact.Ids == null || contact.Ids.Count == 0)
				{
					return false;
				}
			}

			return true;
		}

		public static bool IdentifiersIsFilled(ContactIdsDto contact)
		{
			// BrandCode is not treated as an identifier.
			if (string.IsNullOrEmpty(contact.Id) &&
			    contact.LoyaltyId == Guid.Empty &&
			    string.IsNullOrEmpty(contact.CardNumber) &&
			    string.IsNullOrEmpty(contact.Phone) &&
			    string.IsNullOrEmpty(contact.Email))
			{
				if (contact.Ids == null || contact.Ids.Count == 0)
				{
					return false;
				}
			}

			return true;
		}
	}
}
