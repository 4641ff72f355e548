/*
 * Purchase summary attached to a bonus row, filled by BonusListQueryHandler from the purchase's
 * external id, number, date and shop, and left null for manual bonuses.
 */
using System;
using Talneren.Loyalty.PersonalArea.Application.Queries.Purchase;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Bonus
{
    [SwaggerSchema("Покупка")]
    public class BonusPurchaseDto
    {
        [SwaggerSchema("Идентификатор покупки")]
        public string Id { get; set; }
        [SwaggerSchema("Номер")]
        public string Number { get; set; }
        /// <summary>
        /// For charges this value is copied into the row's Date and sets their place in the sorted
        /// history.
        /// </summary>
        [SwaggerSchema("Дата/время покупки")]
        public DateTime Date { get; set; }
        [SwaggerSchema("Точка продаж или сайта")]
        public ShopDto Shop { get; set; }
    }
}
