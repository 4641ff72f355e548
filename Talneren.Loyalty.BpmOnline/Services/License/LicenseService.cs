using System;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.License
{
    /// <summary>
    /// The licence allows as many active contacts as licences bought. No licence source (data or server) comes
    /// with the package, so the number of licences is 0 and the check refuses.
    /// </summary>
    public class LicenseService : ILicenseService
    {
        private readonly UserConnection _userConnection;

        public LicenseService(UserConnection userConnection)
        {
            _userConnection = userConnection;
        }

        /// <summary>
        /// Passes only with a positive licence count that covers the contacts. For example, 100
        /// licences and 100 contacts passes, while 101 contacts fails.
        /// </summary>
        public bool CheckLicense()
        {
            var licenses = CountLicenses();
            return licenses > 0 && CountActiveContacts() <= licenses;
        }

        /// <summary>
        /// Counts every Contact row with no filter.
        /// </summary>
        public int CountActiveContacts() =>
            new Select(_userConnection).Column(Func.Count("Id")).From("Contact").ExecuteScalar<int>();

        public int CountLicenses() => 0;
    }
}
