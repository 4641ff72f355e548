using System.Collections.Generic;
using Newtonsoft.Json;
using Terrasoft.Common;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Talneren.Common.Events;
using Talneren.Common.EventBusRabbitMq;

namespace Talneren.Loyalty.BpmOnline.Handlers
{
    /// <summary>
    /// Stores integration events as JSON rows in SmrEventLog, tagged with the event name, so
    /// GetEvents can read them back and DeleteEvent can remove them.
    /// </summary>
    public class EventLog : IEventLog
    {
        private readonly UserConnection _userConnection;
        private readonly RabbitMqOptions _options;

        public EventLog(UserConnection userConnection, RabbitMqOptions options = null)
        {
            _userConnection = userConnection;
            _options = options;
        }

        private Insert CreateInsert<T>(string eventName, T @event) where T : IntegrationEvent
        {
            // Stamps the sender on the event object itself before serializing. Without options or
            // a queue name, the sender is "bpm".
            @event.From = _options?.QueueName ?? "bpm";
            var jsonData = JsonConvert.SerializeObject(@event);
            return new Insert(_userConnection)
                .Into("SmrEventLog")
                .Set("type", Column.Parameter(eventName))
                .Set("event", Column.Parameter(jsonData));
        }

        /// <summary>
        /// Runs on the caller's executor, so the insert shares that connection and any transaction
        /// open on it.
        /// </summary>
        public void SaveEvent<T>(string eventName, T @event, DBExecutor dBExecutor) where T : IntegrationEvent
        {
            CreateInsert(eventName, @event).Execute(dBExecutor);
        }

        public void SaveEvent<T>(string eventName, T @event) where T : IntegrationEvent
        {
            CreateInsert(eventName, @event).Execute();
        }

        public IList<EventLogItem> GetEvents()
        {
            // Returns every row in ascending id order. The reader ordinals 0 to 2 follow the
            // column order here, and a NULL type or event fails the read.
            var select = (Select)new Select(_userConnection)
                .From("SmrEventLog")
                .Column("id")
                .Column("type")
                .Column("event")
                .OrderBy(OrderDirectionStrict.Ascending, "id");

            HintsHelper.SpecifyNoLockHints(select, true);

            var result = new List<EventLogItem>(10);
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var dataReader = select.ExecuteReader(dbExecutor))
                {
                    while (dataReader.Read())
                    {
                        result.Add(new EventLogItem { Id = dataReader.GetInt64(0), Type = dataReader.GetString(1), Body = dataReader.GetString(2) });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deleting an id that no longer exists affects no rows.
        /// </summary>
        public void DeleteEvent(long logItemId)
        {
            new Delete(_userConnection)
                .From("SmrEventLog")
                .Where("id")
                .IsEqual(Column.Parameter(logItemId))
                .Execute();
        }
    }
}
