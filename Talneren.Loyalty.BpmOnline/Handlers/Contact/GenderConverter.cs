/*
 * Maps a gender lookup Guid to the integration Gender enum. The Female and Male constants map to
 * their enum members, and any other Guid returns null rather than a default gender.
 */
using System;
using IntegrationEvents = Talneren.Loyalty.IntegrationEvents;

namespace Talneren.Loyalty.BpmOnline.Handlers.Contact
{
    public static class GenderConverter
    {
        public static global::Talneren.Loyalty.IntegrationEvents.Contact.Gender? FromId(Guid genderId)
        {
            if (genderId == Constants.Gender.Female)
                return global::Talneren.Loyalty.IntegrationEvents.Contact.Gender.Female;
            else if (genderId == Constants.Gender.Male)
                return global::Talneren.Loyalty.IntegrationEvents.Contact.Gender.Male;
            else
                return null;
        }
    }
}
