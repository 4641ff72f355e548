/*
 * Response shapes for a promo code in the personal area: the code, the promotions it belongs to,
 * its pool and an optional validity window.
 */
using System;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Contact
{
    [SwaggerSchema("Промокод")]
    public class PromocodeDto
    {
        [SwaggerSchema("Код")]
        public string Code { get; set; }
        
        [SwaggerSchema("Акции")]
        public PromotionDto[] Promotions { get; set; }
        
        [SwaggerSchema("Пул")]
        public PromocodePoolDto Pool { get; set; }
        
        /// <summary>
        /// Both dates are nullable, so either end of the validity window may be absent.
        /// </summary>
        [SwaggerSchema("Дата начала действия")]
        public DateTime? StartDate { get; set; }
        
        [SwaggerSchema("Дата окончания действия")]
        public DateTime? FinishDate { get; set; }
    }

    /// <summary>
    /// A pool is represented by its name alone.
    /// </summary>
    [SwaggerSchema("Пул промокодов")]
    public class PromocodePoolDto
    {
        [SwaggerSchema("Название")]
        public string Name { get; set; }
    }
}
