/*
 * Keeps the stored promo groups in step with promo-group integration events. A create event adds a
 * record unless one with the same id is already stored. An update event changes the stored record,
 * or adds it when none is found. A delete event removes it if present. Each handler saves only
 * after it has added, changed or removed a record. The three rule enums are converted by casting
 * their numbers, so event and domain enum values must keep the same numbering.
 */
using System.Linq;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.PromoGroup;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.PromoGroup
{
    public class PromoGroupEventHandler :
        IIntegrationEventHandler<PromoGroupCreatedEvent>,
        IIntegrationEventHandler<PromoGroupUpdatedEvent>,
        IIntegrationEventHandler<PromoGroupDeletedEvent>
    {
        private readonly IStorage _storage;

        public PromoGroupEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(PromoGroupCreatedEvent @event)
        {
            // If a record with this id is already stored, the event does nothing, so a create
            // event delivered twice does not add a duplicate.
            if (_storage.PromoGroup.Any(c => c.Id == @event.RecordId))
            {
                return;
            }

            var promoGroup = new Domain.PromoGroup(@event.RecordId, @event.Name, @event.ParentGroupId, @event.Priority,
                GetBonusRule(@event.BonusRule), GetDiscountRule(@event.DiscountRule), GetExcludeRuleType(@event.DiscountRuleExcludedType),
                @event.UseMaxDiscount, @event.MaxDiscountAmount);
            _storage.PromoGroup.Add(promoGroup);

            _storage.SaveChanges();
        }

        public void Handle(PromoGroupUpdatedEvent @event)
        {
            var promoGroup = _storage.PromoGroup.Find(@event.RecordId);
            if (promoGroup != null)
            {
                promoGroup.Update(@event.Name, @event.ParentGroupId,
                    @event.Priority, GetBonusRule(@event.BonusRule),
                    GetDiscountRule(@event.DiscountRule),
                    GetExcludeRuleType(@event.DiscountRuleExcludedType),
                    @event.UseMaxDiscount,
                    @event.MaxDiscountAmount);

                _storage.SaveChanges();
                return;
            }

            // If the update's id is not stored, the record is built from the event's fields, so an
            // update that arrives before its create still leaves the group in place.
            promoGroup = new Domain.PromoGroup(@event.RecordId, @event.Name, @event.ParentGroupId, @event.Priority, GetBonusRule(@event.BonusRule),
                GetDiscountRule(@event.DiscountRule), GetExcludeRuleType(@event.DiscountRuleExcludedType),
                @event.UseMaxDiscount, @event.MaxDiscountAmount);

            _storage.PromoGroup.Add(promoGroup);
            _storage.SaveChanges();
        }

        public void Handle(PromoGroupDeletedEvent @event)
        {
            // Deleting an id that is not stored changes nothing and skips the save.
            var obj = _storage.PromoGroup.FirstOrDefault(i => i.Id == @event.RecordId);
            if (obj != null)
            {
                _storage.PromoGroup.Remove(obj);
                _storage.SaveChanges();
            }
        }

        private static Domain.BonusRule GetBonusRule(BonusRule rule)
        {
            // The cast keeps the underlying number, not the member name, so an event value with no
            // matching domain member passes through as an undefined domain value.
            return (Domain.BonusRule)rule;
        }

        private static Domain.DiscountRule GetDiscountRule(DiscountRule rule)
        {
            return (Domain.DiscountRule)rule;
        }

        private static Domain.ExcludeRuleType GetExcludeRuleType(Talneren.Loyalty.IntegrationEvents.PromoGroup.ExcludeRuleType type)
        {
            return (Domain.ExcludeRuleType)type;
        }
    }
}
