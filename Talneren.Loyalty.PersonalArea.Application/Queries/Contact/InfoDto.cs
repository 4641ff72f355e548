using Talneren.Loyalty.PersonalArea.Application.Services;
using Talneren.Loyalty.PersonalArea.Application.Services.BonusBalance;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using System.Collections.Generic;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Contact
{
    /// <summary>
    /// Информация о контакте
    /// </summary>
    [SwaggerSchema("Информация о контакте")]
    public class InfoDto
    {
        /// <summary>
        /// Контакт
        /// </summary>
        [SwaggerSchema("Контакт")]
        public ContactDto Contact { get; set; }

        /// <summary>
        /// Карты контакта
        /// </summary>
        [SwaggerSchema("Карты контакта")]
        public CardDto[] Cards { get; set; }
        /// <summary>
        /// Бонусный баланс по типам бонусных баллов
        /// </summary>
        [SwaggerSchema("Бонусный баланс по типам бонусных баллов")]
        public Dictionary<string, BonusBalanceDto> BonusInfo { get; set; }

        /// <summary>
        /// Баланс по основному (main) типу бонусных баллов
        /// </summary>
        [SwaggerSchema("Баланс по основному (main) типу бонусных баллов")]
        public double BonusBalance { get; set; }

        /// <summary>
        /// Общий баланс по основному (main) типу бонусных баллов (BonusBalance + сумма будущих начислений)
        /// </summary>
        [SwaggerSchema("Общий баланс по основному (main) типу бонусных баллов (BonusBalance + сумма будущих начислений)")]
        public double TotalBonusBalance { get; set; }

        /// <summary>
        /// Промокоды
        /// </summary>
        [SwaggerSchema("Промокоды")]
        public PromocodeDto[] PromoCodes { get; set; }
    }
}
