using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Purchase
{
    /// <summary>
    /// Точка продаж или сайт
    /// </summary>
    [SwaggerSchema("Точка продаж или сайт")]
    public class ShopDto
    {
        /// <summary>
        /// Название
        /// </summary>
        [SwaggerSchema("Название")]
        public string Name { get; set; }

        /// <summary>
        /// Код
        /// </summary>
        [SwaggerSchema("Код")]
        public string Code { get; set; }
    }
}
