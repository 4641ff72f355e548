/*
 * A settings holder with one mutable sender name string.
 */
namespace Talneren.Loyalty.Processing.Storage
{
    public class EventLogOptions
    {
        public string SenderName { get; set; }
    }
}
