/*
 * A plain data object for one purchase. Each property's Description attribute supplies a label
 * that can be read through System.ComponentModel metadata.
 */
using System;
using System.ComponentModel;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.Queries.Purchase;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Bonus
{
    public class PurchaseDto
    {
        [Description("Идентификатор покупки")]
        public string Id { get; set; }

        [Description("Номер")]
        public string Number { get; set; }

        /// <summary>
        /// This is non-nullable, so an unset value stays DateTime.MinValue.
        /// </summary>
        [Description("Дата/время покупки")]
        public DateTime Date { get; set; }

        [Description("Точка продаж")]
        public ShopDto Shop { get; set; }
    }
}
