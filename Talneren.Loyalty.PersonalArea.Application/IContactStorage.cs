/*
 * Finds a contact by loyalty Guid, id, card number, phone, email or external ids within a brand,
 * returning either the entity or only its Guid. It also checks external ids for uniqueness. The
 * card handler passes normalized phone and email and treats a null contact as no match.
 */
using System;
using System.Collections.Generic;
using Talneren.Loyalty.PersonalArea.Domain;

namespace Talneren.Loyalty.PersonalArea.Application
{
    public interface IContactStorage
    {
        Contact FindContact(
            Guid loyaltyId,
            string id,
            string cardNumber,
            string phone,
            string email,
            Brand brand,
            Dictionary<string, string> externalIds);

        Guid FindContactId(
            Guid loyaltyId,
            string id,
            string cardNumber,
            string phone,
            string email,
            Brand brand,
            Dictionary<string, string> externalIds);
        
        bool CheckUniqueExternalIds(IList<ExternalId> externalIds);
    }
}
