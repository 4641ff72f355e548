using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.ChargeBonus
{
    /// <summary>
    /// Charges bonus points to every listed contact, using one shared set of parameters and linking
    /// the charges to one campaign.
    /// </summary>
    public interface IChargeBonusService
    {
        #region Methods: Public

        /// <summary>
        /// Начислить бонусные баллы контактам
        /// </summary>
        /// <param name="contactIds">Список контактов</param>
        /// <param name="parameters">Параметры начисления бонусов</param>
        /// <param name="campaignId">Id кампании</param>
        void ChargeBonusForContacts(IList<Guid> contactIds, ChargeBonusParameters parameters, Guid campaignId);

        #endregion
    }
}
