/*
 * Stores failed entity integration events as rows of SmrEventErrorLog and reads them back for
 * replay. Save writes the record id, the event's assembly-qualified runtime type name and its
 * Json.NET body. EventDto brings a row back with its Id, so Delete removes exactly that row. Both
 * readers share one select ordered by ascending Id and map its columns by position.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Terrasoft.Common;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Talneren.Loyalty.IntegrationEvents;

namespace Talneren.Loyalty.BpmOnline.IntegrationEvents
{
    public class EventDto
    {
        public long Id { get; set; }

        public Guid RecordId { get; set; }

        /// <summary>The event's type (assembly-qualified name).</summary>
        public string Type { get; set; }

        public string Body { get; set; }
    }

    /// <summary>Events whose handling failed, kept in SmrEventErrorLog until they are handled again.</summary>
    public class EventErrorLog : IEventErrorLog
    {
        private readonly UserConnection _userConnection;

        public EventErrorLog(UserConnection userConnection)
        {
            _userConnection = userConnection;
        }

        public void Save(EntityIntegrationEvent @event)
        {
            new Insert(_userConnection).Into("SmrEventErrorLog")
                .Set("RecordId", Column.Parameter(@event.RecordId))
                .Set("Type", Column.Parameter(@event.GetType().AssemblyQualifiedName))
                .Set("Body", Column.Parameter(JsonConvert.SerializeObject(@event)))
                .Execute();
        }

        public void Delete(EventDto @event)
        {
            new Delete(_userConnection).From("SmrEventErrorLog").Where("Id").IsEqual(Column.Parameter(@event.Id)).Execute();
        }

        /// <summary>
        /// IntegrationEventHandler calls this to see whether a record still has failed events
        /// before handling a new one.
        /// </summary>
        public IList<EventDto> GetErrorEvents(Guid recordId) =>
            Read((Select)CreateSelect().Where("RecordId").IsEqual(Column.Parameter(recordId)));

        public IList<EventDto> GetAllErrorEvents() => Read(CreateSelect());

        private Select CreateSelect() =>
            new Select(_userConnection).Column("Id").Column("RecordId").Column("Type").Column("Body")
                .From("SmrEventErrorLog").OrderBy(OrderDirectionStrict.Ascending, "Id");

        private IList<EventDto> Read(Select select)
        {
            var result = new List<EventDto>();
            using (var dbExecutor = _userConnection.EnsureDBConnection())
            using (var reader = select.ExecuteReader(dbExecutor))
            {
                while (reader.Read())
                {
                    // Columns are read in the order CreateSelect lists them; GetInt64 needs Id to
                    // be a 64-bit column, and Type and Body are read without DBNull checks.
                    result.Add(new EventDto { Id = reader.GetInt64(0), RecordId = reader.GetGuid(1), Type = reader.GetString(2), Body = reader.GetString(3) });
                }
            }
            return result;
        }
    }
}
