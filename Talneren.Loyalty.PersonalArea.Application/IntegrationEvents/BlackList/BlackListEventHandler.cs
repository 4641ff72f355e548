/*
 * Keeps the local email and phone blacklists in step with blacklist items that are created,
 * updated and deleted through integration events. Each handler uses RecordId as the item key, or
 * Id when RecordId is default. A value containing '@' is treated as an email; anything else is
 * treated as a phone and normalised with PhoneConverter. When an update adds an item id to one
 * list, the same id is removed from the other list.
 */
using System.Linq;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.BlackList;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Service;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.BlackList
{
    public class BlackListEventHandler : IIntegrationEventHandler<BlackListItemCreatedEvent>,
                                         IIntegrationEventHandler<BlackListItemUpdatedEvent>,
                                         IIntegrationEventHandler<BlackListItemDeletedEvent>
    {
        private readonly IStorage _storage;

        public BlackListEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(BlackListItemCreatedEvent @event)
        {
            // RecordId wins unless it is default, in which case Id is used, as in the other
            // handlers.
            var id = @event.RecordId != default ? @event.RecordId : @event.Id;

            if (@event.Value.Contains('@'))
            {
                @event.Value = @event.Value?.ToLower();

                // An id that is already stored returns early without saving, so a redelivered
                // create event changes nothing.
                if (_storage.EmailBlackList.Any(i => i.Id == id))
                {
                    return;
                }

                var email = new BlackListItemEmail(id, @event.Value);
                _storage.EmailBlackList.Add(email);
            }
            else
            {
                if (_storage.PhoneBlackList.Any(i => i.Id == id))
                {
                    return;
                }

                // Телефон может прийти в формате, введенным клиентом, поэтому нужно его привести к универсальному формату
                var phoneInUniversalFormat = PhoneConverter.ConvertToUniversalFormat(@event.Value);
                var phone = new BlackListItemPhone(id, phoneInUniversalFormat);
                _storage.PhoneBlackList.Add(phone);
            }

            _storage.SaveChanges();
        }

        public void Handle(BlackListItemUpdatedEvent @event)
        {
            var id = @event.RecordId != default ? @event.RecordId : @event.Id;

            if (@event.Value.Contains('@'))
            {
                var email = EmailConverter.ConvertEmail(@event.Value);

                var item = _storage.EmailBlackList.FirstOrDefault(i => i.Id == id);
                // An existing email item only has its address replaced. The phone list is checked
                // for the same id only when the email item is new.
                if (item != null)
                {
                    item.Email = email;
                }
                else
                {
                    item = new BlackListItemEmail(id, email);
                    _storage.EmailBlackList.Add(item);

                    // Обработка кейса, когда записи из телефонной ЧС переносят в email ЧС
                    var phone = _storage.PhoneBlackList.FirstOrDefault(i => i.Id == id);
                    if (phone != null)
                    {
                        _storage.PhoneBlackList.Remove(phone);
                    }
                }
            }
            else
            {
                var item = _storage.PhoneBlackList.FirstOrDefault(i => i.Id == id);

                // Телефон может прийти в формате, введенным клиентом, поэтому нужно его привести к универсальному формату
                var phoneInUniversalFormat = PhoneConverter.ConvertToUniversalFormat(@event.Value);

                // An unknown id on update creates the item, so an update that arrives before its
                // create still takes effect. In that case any email entry with the same id is then
                // removed.
                if (item != null)
                {
                    item.Phone = phoneInUniversalFormat;
                }
                else
                {
                    item = new BlackListItemPhone(id, phoneInUniversalFormat);
                    _storage.PhoneBlackList.Add(item);

                    // Обработка кейса, когда записи из email ЧС переносят в телефонную ЧС
                    var email = _storage.EmailBlackList.FirstOrDefault(i => i.Id == id);
                    if (email != null)
                    {
                        _storage.EmailBlackList.Remove(email);
                    }
                }
            }

            _storage.SaveChanges();
        }

        public void Handle(BlackListItemDeletedEvent @event)
        {
            var id = @event.RecordId != default ? @event.RecordId : @event.Id;

            // The phone list is checked first, and the email list only when no phone item has that
            // id. An unknown id still reaches SaveChanges but changes nothing.
            var phone = _storage.PhoneBlackList.FirstOrDefault(i => i.Id == id);
            if (phone != null)
            {
                _storage.PhoneBlackList.Remove(phone);
            }
            else
            {
                var email = _storage.EmailBlackList.FirstOrDefault(i => i.Id == id);
                if (email != null)
                {
                    _storage.EmailBlackList.Remove(email);
                }
            }

            _storage.SaveChanges();
        }
    }
}
