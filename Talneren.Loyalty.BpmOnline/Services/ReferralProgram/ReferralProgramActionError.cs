
namespace Talneren.Loyalty.BpmOnline.Services.ReferralProgram
{
    /// <summary>
    /// Reason codes for a failed referral program action. Default is returned for unexpected
    /// exceptions.
    /// </summary>
    public enum ReferralProgramActionError
    {
        Default = 0,
        /// <summary>
        /// Нет соединения с Live
        /// </summary>
        NotConnectionToEventBus = 1,
        /// <summary>
        /// Нет лицензии
        /// </summary>
        NotLicensed = 2,
        /// <summary>
        /// Нет прав.
        /// </summary>
        NotRights = 3,
    }
}
