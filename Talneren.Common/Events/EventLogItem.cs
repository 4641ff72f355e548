/*
 * A logged integration event with its numeric key, type name and body text.
 */
namespace Talneren.Common.Events
{
    public class EventLogItem
    {
        public long Id { get; set; }

        public string Type { get; set; }

        public string Body { get; set; }
    }
}
