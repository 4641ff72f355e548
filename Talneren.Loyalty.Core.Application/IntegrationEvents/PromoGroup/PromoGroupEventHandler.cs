/*
 * Mirrors promo groups from integration events into local storage, with their parent, priority,
 * bonus and discount rules and maximum discount settings. Unlike the other handlers, it keys
 * groups by RecordId only. Creation skips known ids, update applies all fields through Update or
 * creates the group when it is missing, and deletion removes the group if it is present. The three
 * private helpers convert the event enums to the storage enums.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Application.ModelExtentions;
using Talneren.Loyalty.IntegrationEvents.PromoGroup;
using System.Linq;
using Model = Talneren.Loyalty.Core.DB.Model;
using BonusRule = Talneren.Loyalty.Core.DB.Enums.BonusRule;
using DiscountRule = Talneren.Loyalty.Core.DB.Enums.DiscountRule;
using ExcludeRuleType = Talneren.Loyalty.Core.DB.Enums.ExcludeRuleType;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.PromoGroup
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
            // A redelivered creation event is ignored, so it does not overwrite a group that a
            // later update has already changed.
            if (_storage.PromoGroup.Any(c => c.Id == @event.RecordId))
            {
                return;
            }
            var promoGroup = new Model.PromoGroup(
                @event.RecordId,
                @event.Name,
                @event.ParentGroupId,
                @event.Priority,
                GetBonusRule(@event.BonusRule),
                GetDiscountRule(@event.DiscountRule),
                GetExcludeRuleType(@event.DiscountRuleExcludedType),
                @event.UseMaxDiscount,
                @event.MaxDiscountAmount);
            _storage.PromoGroup.Add(promoGroup);
            _storage.SaveChanges();
        }

        public void Handle(PromoGroupUpdatedEvent @event)
        {
            var promoGroup = _storage.PromoGroup.Find(@event.RecordId);
            if (promoGroup != null)
            {
                // All fields are replaced together, and the rule values pass through the same
                // casts as in creation.
                promoGroup.Update(
                    @event.Name,
                    @event.ParentGroupId,
                    @event.Priority,
                    GetBonusRule(@event.BonusRule),
                    GetDiscountRule(@event.DiscountRule),
                    GetExcludeRuleType(@event.DiscountRuleExcludedType),
                    @event.UseMaxDiscount,
                    @event.MaxDiscountAmount);
                _storage.SaveChanges();
            }
            else
            {
                // An update for an unknown group builds it exactly as the creation handler would,
                // so a missed creation event is recovered.
                promoGroup = new Model.PromoGroup(
                    @event.RecordId,
                    @event.Name,
                    @event.ParentGroupId,
                    @event.Priority,
                    GetBonusRule(@event.BonusRule),
                    GetDiscountRule(@event.DiscountRule),
                    GetExcludeRuleType(@event.DiscountRuleExcludedType),
                    @event.UseMaxDiscount,
                    @event.MaxDiscountAmount);
                _storage.PromoGroup.Add(promoGroup);
                _storage.SaveChanges();
            }
        }

        public void Handle(PromoGroupDeletedEvent @event)
        {
            // Deleting an unknown group is a no-op, and nothing is saved.
            var promoGroup = _storage.PromoGroup.FirstOrDefault(i => i.Id == @event.RecordId);
            if (promoGroup != null)
            {
                _storage.PromoGroup.Remove(promoGroup);
                _storage.SaveChanges();
            }
        }

        /// <summary>
        /// Each helper casts by the underlying numeric value, not by name, so the event enum and
        /// the storage enum must keep the same value for each member. A value with no matching
        /// member is cast through without an error.
        /// </summary>
        private static BonusRule GetBonusRule(Loyalty.IntegrationEvents.PromoGroup.BonusRule rule)
        {
            return (BonusRule)rule;
        }

        private static DiscountRule GetDiscountRule(Loyalty.IntegrationEvents.PromoGroup.DiscountRule rule)
        {
            return (DiscountRule)rule;
        }

        private static ExcludeRuleType GetExcludeRuleType(Loyalty.IntegrationEvents.PromoGroup.ExcludeRuleType type)
        {
            return (ExcludeRuleType)type;
        }
    }
}
