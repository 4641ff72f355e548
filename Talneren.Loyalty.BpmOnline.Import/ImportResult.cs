/*
 * Outcome of an import: a success flag and an optional message that stays null unless given.
 */
namespace Talneren.Loyalty.BpmOnline.Import
{
    public class ImportResult
    {
        public ImportResult(bool success, string message = null)
        {
            Success = success;
            Message = message;
        }

        public ImportResult()
        {
        }

        public bool Success { get; set; }
        
        public string Message { get; set; }
    }
}
