/*
 * Outcome of a referral program action: a success flag, an error kind and a message.
 */
namespace Talneren.Loyalty.BpmOnline.Services.ReferralProgram
{
    public class ReferralProgramActionResult
    {
        public bool Success { get; set; }

        public ReferralProgramActionError Error { get; set; }

        public string Message { get; set; }
    }
}
