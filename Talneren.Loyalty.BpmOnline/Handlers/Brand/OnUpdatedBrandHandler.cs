/*
 * Publishes an update event for a changed brand record. The event carries the full current set of
 * brand values (identity, code, name, money-to-bonus-point ratio, and the cash-box and
 * personal-area SMS sender names and templates) rather than only the changed ones. Each value is
 * read under the ColumnValueName the schema gives for its column, and the record Id goes into both
 * RecordId and BrandId.
 */
using System;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Brand;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Brand
{
    public class OnUpdatedBrandHandler: IOnUpdatedHandler
    {
        private readonly IEventLog _eventBus;

        /// <summary>
        /// Создает экземпляр OnUpdatedBrandHandler
        /// </summary>
        /// <param name="eventBus">Сервис для записи события в таблицу Log_Event</param>
        public OnUpdatedBrandHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        /// <summary>
        /// Метод записывает интеграционное событие BrandUpdatedEvent в таблицу Log_Event
        /// </summary>
        /// <param name="entity">Сущность типа Brand</param>
        public void OnUpdated(Entity entity)
        {
            // Every listed column is copied whether or not it changed, so a receiver can replace
            // its whole brand copy from one event.
            BrandUpdatedEvent domainEvent = CreateEvent(entity);
            _eventBus.SaveEvent("BrandUpdated", domainEvent);
        }

        /// <summary>
        /// Метод создает экземпляр BrandUpdatedEvent
        /// </summary>
        /// <param name="entity">Сущность типа Brand</param>
        /// <returns></returns>
        private BrandUpdatedEvent CreateEvent(Entity entity)
        {
            // Column value names are resolved from the schema on each call by literal name, so
            // these strings must track the Brand schema's column names.
            string brandIdEntityColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            string brandCodeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;
            string brandNameColumnName = entity.Schema
                .Columns
                .FindByName("Name").ColumnValueName;
            // The value comes from MoneyToBonusPointRatio and is read as double, despite the
            // variable's different name.
            string bonusPerMoneyColumnName = entity.Schema.Columns.FindByName("MoneyToBonusPointRatio").ColumnValueName;
            string needSendSmsFromCashBoxColumnName = entity.Schema
                .Columns
                .FindByName("NeedSendSmsFromCashBox")
                .ColumnValueName;
            string cashBoxSmsSenderNameColumnName = entity.Schema
                .Columns
                .FindByName("CashBoxSmsSenderName")
                .ColumnValueName;
            string cashBoxSmsTemplateColumnName = entity.Schema
                .Columns
                .FindByName("CashBoxSmsTemplate")
                .ColumnValueName;
            string personalAreaSmsSenderNameColumnName = entity.Schema
                .Columns
                .FindByName("PersonalAreaSmsSenderName")
                .ColumnValueName;
            string personalAreaSmsTemplateColumnName = entity.Schema
                .Columns
                .FindByName("PersonalAreaSmsTemplate")
                .ColumnValueName;

            // The field set is the same as BrandCreatedEvent in OnInsertedBrandHandler, so
            // creation and update messages describe a brand identically and must be changed
            // together.
            var @event = new BrandUpdatedEvent
            {
                RecordId = entity.GetTypedColumnValue<Guid>(brandIdEntityColumnName),
                BrandId = entity.GetTypedColumnValue<Guid>(brandIdEntityColumnName),
                Name = entity.GetTypedColumnValue<string>(brandNameColumnName),
                Code = entity.GetTypedColumnValue<string>(brandCodeColumnName),
                MoneyToBonusPointRatio = entity.GetTypedColumnValue<double>(bonusPerMoneyColumnName),
                NeedSendSmsFromCashBox = entity.GetTypedColumnValue<bool>(needSendSmsFromCashBoxColumnName),
                CashBoxSmsSenderName = entity.GetTypedColumnValue<string>(cashBoxSmsSenderNameColumnName),
                CashBoxSmsTemplate = entity.GetTypedColumnValue<string>(cashBoxSmsTemplateColumnName),
                PersonalAreaSmsSenderName = entity.GetTypedColumnValue<string>(personalAreaSmsSenderNameColumnName),
                PersonalAreaSmsTemplate = entity.GetTypedColumnValue<string>(personalAreaSmsTemplateColumnName)
            };
            return @event;
        }
    }
}
