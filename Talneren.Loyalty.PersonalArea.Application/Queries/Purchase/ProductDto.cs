using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Purchase
{
    /// <summary>
    /// Товар
    /// </summary>
    public class ProductDto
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

        /// <summary>
        /// Количество
        /// </summary>
        [SwaggerSchema("Количество")]
        public double Quantity { get; set; }

        /// <summary>
        /// Стоимость
        /// </summary>
        [SwaggerSchema("Стоимость")]
        public double Amount { get; set; }
    }
}
