/*
 * Confirms a contact's phone by code. The handler resolves the brand, normalises phone and email,
 * and passes loyalty id, id, card number, phone, email and extra ids to FindContact within that
 * brand. It then compares the stored code with the supplied one and, on a match, clears the code,
 * confirms the phone, records a PhoneConfirmed event and saves.
 */
using Talneren.Common.CQRS;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain.Service;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Contact.CheckCode
{
    public class CheckCodeCommandHandler: ICommandHandler<CheckCodeCommand, Result>
    {
        private readonly IStorage _storage;
        private readonly IContactStorage _contactStorage;
        private readonly IBrandStorage _brandStorage;
        
        public CheckCodeCommandHandler(IStorage storage, IContactStorage contactStorage, IBrandStorage brandStorage)
        {
            _storage = storage;
            _contactStorage = contactStorage;
            _brandStorage = brandStorage;
        }
        
        /// <inheritdoc />
        public Result Handle(CheckCodeCommand command)
        {
            var brand = _brandStorage.GetByCode(command.Contact.BrandCode);
            if (brand == null)
                return Result.Fail("brand_not_found");

            // An empty phone is left null, so the converter only sees non-empty input and
            // FindContact gets no phone.
            string convertedPhone = null;
            if (!string.IsNullOrEmpty(command.Contact.Phone))    
                convertedPhone = PhoneConverter.ConvertToUniversalFormat(command.Contact.Phone);

            var convertedEmail = EmailConverter.ConvertEmail(command.Contact.Email);
            
            var contact = _contactStorage.FindContact(command.Contact.LoyaltyId, 
                command.Contact.Id,
                command.Contact.CardNumber,
                convertedPhone, 
                convertedEmail,
                brand,
                command.Contact.Ids);
            
            if (contact == null)
                return Result.Fail("contact_not_found");

            // Exact, case-sensitive string match; any mismatch falls through to invalid_code
            // without changing anything.
            if (contact.Code == command.Code)
            {
                // Clearing the code makes a repeat of the same request fail with invalid_code, so
                // a code confirms only once.
                contact.Code = null;
                contact.ConfirmPhone();
                var phoneConfirmedEvent = CreateEvent(contact);
                _storage.SaveEvent("PhoneConfirmed", phoneConfirmedEvent);
                // SaveChanges is the last step, after both the contact changes and the
                // PhoneConfirmed event are in place.
                _storage.SaveChanges();
                
                return Result.Success();
            }
            
            return Result.Fail("invalid_code");
        }
        
        private static PhoneConfirmedEvent CreateEvent(Domain.Contact contact)
        {
            var phoneConfirmedEvent = new PhoneConfirmedEvent
            {
                ContactId = contact.Id,
                RecordId = contact.Id
            };

            return phoneConfirmedEvent;
        }
    }
}
