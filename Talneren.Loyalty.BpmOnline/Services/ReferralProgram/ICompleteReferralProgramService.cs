/*
 * Declares completing expired referral programs, reporting a ReferralProgramActionResult.
 */
namespace Talneren.Loyalty.BpmOnline.Services.ReferralProgram
{
    public interface ICompleteReferralProgramService
    {
        ReferralProgramActionResult CompleteExpired();
    }
}
