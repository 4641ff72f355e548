/*
 * Publishes a PromoGroupUpdated event whenever a promotion group record is updated, built the same
 * way as on insert. The Name, Group, Priority and Data columns are resolved through the schema,
 * and the promotion group storage turns the Data text into a DTO. The DTO's rules, maximum
 * discount amount, use-max-discount flag and excluded discount type are copied into the event.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Attributes;
using Talneren.Loyalty.BpmOnline.Models;
using Talneren.Loyalty.BpmOnline.Services.PromotionGroup;
using Talneren.Loyalty.IntegrationEvents.PromoGroup;
using System;
using Terrasoft.Core;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.PromoGroup
{
    [SchemaHandler(typeof(PromotionGroupModel))]
    public class OnUpdatedPromoGroupHandler : IOnUpdatedHandler
    {
        private readonly IEventLog _eventBus;
        private readonly IPromotionGroupStorage _promotionGroupStorage;

        public OnUpdatedPromoGroupHandler(IEventLog eventBus, IPromotionGroupStorage promotionGroupStorage)
        {
            _eventBus = eventBus;
            _promotionGroupStorage = promotionGroupStorage;
        }

        public void OnUpdated(Entity entity)
        {
            string nameColumnName = entity.Schema.Columns.FindByName("Name").ColumnValueName;
            string groupColumnName = entity.Schema.Columns.FindByName("Group").ColumnValueName;
            string priorityColumnName = entity.Schema.Columns.FindByName("Priority").ColumnValueName;
            string dataColumnName = entity.Schema.Columns.FindByName("Data").ColumnValueName;

            // The DTO is rebuilt from the current Data text on every update, so the event carries
            // the full rule set and not just the fields that changed.
            var dataDto = _promotionGroupStorage.CreateGroupDataDto(entity.GetTypedColumnValue<string>(dataColumnName));
            Guid? parentGroupId = entity.GetTypedColumnValue<Guid>(groupColumnName);

            _eventBus.SaveEvent("PromoGroupUpdated", new PromoGroupUpdatedEvent
            {
                RecordId = entity.PrimaryColumnValue,
                Name = entity.GetTypedColumnValue<string>(nameColumnName),
                Priority = entity.GetTypedColumnValue<int>(priorityColumnName),
                BonusRule = dataDto.BonusRule,
                DiscountRule = dataDto.DiscountRule,
                MaxDiscountAmount = dataDto.MaxDiscountAmount,
                ParentGroupId = parentGroupId == Guid.Empty ? null : parentGroupId,
                UseMaxDiscount = dataDto.UseMaxDiscount,
                DiscountRuleExcludedType = dataDto.DiscountRuleExcludedType
            });
        }
    }
}
