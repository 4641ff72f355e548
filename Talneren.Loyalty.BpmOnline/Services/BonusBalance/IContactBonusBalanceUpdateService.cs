using System;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
    /// <summary>
    /// Reads and recalculates contact bonus balances for each bonus type. A balance is found either
    /// by its own Id or by the contact and bonus type pair. The date sets the moment the balance is
    /// taken. Recalculation covers either one contact and type or all contacts.
    /// </summary>
    public interface IContactBonusBalanceUpdateService
    {
        /// <summary>
        /// Возвращает информацию о бонусном балансе
        /// </summary>
        /// <param name="bonusBalanceId">Id бонусного баланса</param>
        /// <param name="date">Дата снятия баланса</param>
        /// <returns>Объект BonusBalanceDto</returns>
        BonusBalanceDto GetBonusBalance(Guid bonusBalanceId, DateTime date);

        /// <summary>
        /// Возвращает информацию о бонусном балансе
        /// </summary>
        /// <param name="contactId">Id контакта</param>
        /// <param name="typeId">Id типа бонусов</param>
        /// <param name="date">Дата снятия баланса</param>
        /// <returns>Объект BonusBalanceDto</returns>
        BonusBalanceDto GetBonusBalance(Guid contactId, Guid typeId, DateTime date);

        /// <summary>
        /// Пересчитать и обновить бонусный баланс контакта
        /// </summary>
        /// <param name="contactId">Id контакта</param>
        /// <param name="typeId">Id типа бонусов</param>
        void CalculateAndUpdateBonusBalance(Guid contactId, Guid typeId);

        /// <summary>
        /// Пересчитать и обновить бонусный баланс всех контактов
        /// </summary>
        void CalculateAndUpdateAllBonusBalances();
    }
}
