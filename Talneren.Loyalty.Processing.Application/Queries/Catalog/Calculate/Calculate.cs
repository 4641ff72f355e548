using System;
using System.ComponentModel.DataAnnotations;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Services;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.Queries.Catalog.Calculate
{
	/// <summary>Рассчет скидок для клиента для товаров в каталоге</summary>
	public class CalculateQuery : IQuery<Result<CalculateResultDto>>
	{
		/// <summary>Данные клиента</summary>
		[Required]
		[SwaggerSchema("Данные клиента")]
		public ClientInfoDto Client { get; set; }
		/// <summary>Дата и время</summary>
		[Required]
		[SwaggerSchema("Дата и время")]
		public DateTime Date { get; set; }
		/// <summary>Код торговой точки</summary>
		[Required]
		[StringLength(50)]
		[SwaggerSchema("Код точки продажи")]
		public string ShopCode { get; set; }
		/// <summary>Товары</summary>
		[Required]
		[MaxLength(36)]
		[SwaggerSchema("Товары")]
		public ProductInCatalogDto[] Products { get; set; }
		/// <summary>Форма оплаты</summary>
		[SwaggerSchema("Форма оплаты")]
		public PaymentForm PaymentForm { get; set; }
		/// <summary>Способ доставки</summary>
		[SwaggerSchema("Способ доставки")]
		public DeliveryMethod DeliveryMethod { get; set; }
		/// <summary>Использовать только максимальную скидку на акции</summary>
		[SwaggerSchema("Использовать только максимальную скидку")]
		public bool UseMaxDiscount { get; set; }
	}
	
	/// <summary>Результат рассчета для выбранного клиента</summary>
	public class CalculateResultDto
	{
		/// <summary>Данные клиента</summary>
		[SwaggerSchema("Данные клиента")]
		public ContactDto Client { get; set; }
		/// <summary>Скидки всех товаров</summary>
		[SwaggerSchema("Скидки на товары")]
		public ProductDiscountDto[] ProductDiscounts { get; set; }
	}

	/// <summary>Результат рассчета скидки на товар</summary>
	public class ProductDiscountDto
	{
		/// <summary>Идентификатор товара</summary>
		[SwaggerSchema("Код продукта")]
		public string Code { get; set; }
		/// <summary>Скидки на товар</summary>
		[SwaggerSchema("Скидки, распространяющиеся на продукт")]
		public DiscountDto[] Discounts { get; set; }
		/// <summary>Скидка в денежных еденицах</summary>
		[SwaggerSchema("Сумма скидок в денежных еденицах")]
		public double Discount { get; set; }
	}

	/// <summary>
	/// One discount on a product, as listed in ProductDiscountDto.Discounts: the promotion it comes
	/// from, its type and its amount in money units. Discount is a double, so values such as 0.1
	/// are held inexactly, and adding several of them can leave a small remainder (0.1 + 0.2 gives
	/// 0.30000000000000004). Round before comparing amounts or showing a total.
	/// </summary>
	public class DiscountDto
	{
		/// <summary>Акция</summary>
		[SwaggerSchema("Акция")]
		public PromoDto Promotion { get; set; }
		/// <summary>Тип скидки</summary>
		[SwaggerSchema("Тип скидки")]
		public DiscountType Type { get; set; }
		/// <summary>Сумма скидки в денежных еденицах</summary>
		[SwaggerSchema("Скидка в денежных еденицах")]
		public double Discount { get; set; }
	}
}
