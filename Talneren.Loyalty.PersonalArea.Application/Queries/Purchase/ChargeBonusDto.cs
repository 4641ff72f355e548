using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Swashbuckle.AspNetCore.Annotations;
using System;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Purchase
{
    /// <summary>
    /// Начисление бонусов
    /// </summary>
    [SwaggerSchema("Начисление бонусов")]
    public class ChargeBonusDto
    {
        /// <summary>
        /// Тип бонусных баллов
        /// </summary>
        [SwaggerSchema("Тип бонусных баллов")]
        public string Type { get; set; }

        /// <summary>
        /// Количество
        /// </summary>
        [SwaggerSchema("Количество")]
        public double Amount { get; set; }

        /// <summary>
        /// Акция
        /// </summary>
        [SwaggerSchema("Акция")]
        public PromotionDto Promotion { get; set; }

        /// <summary>
        /// Дата начала действия
        /// </summary>
        [SwaggerSchema("Дата начала действия")]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Дата окончания действия
        /// </summary>
        [SwaggerSchema("Дата окончания действия")]
        public DateTime FinishDate { get; set; }
    }
}
