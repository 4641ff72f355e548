/*
 * Builds a name string from an operation Id and amount, with an optional user connection.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.ChargeBonus
{
    public interface IChargeBonusNamingService
    {
        string GetName(Guid operationId, double amount, Terrasoft.Core.UserConnection userConnection = null);
    }
}
