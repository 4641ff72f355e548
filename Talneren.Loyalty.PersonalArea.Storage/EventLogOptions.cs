/*
 * Holds a single settable sender name, which is null until assigned.
 */
namespace Talneren.Loyalty.PersonalArea.Storage
{
    public class EventLogOptions
    {
        public string SenderName { get; set; }
    }
}
