/*
 * Carries one settable sender name string, with no default or validation.
 */
namespace Talneren.Loyalty.Core.Storage {
	public class EventLogOptions {
		public string SenderName { get; set; }
	}
}
