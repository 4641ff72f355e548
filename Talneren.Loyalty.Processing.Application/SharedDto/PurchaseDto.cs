/*
 * Purchase data used when selecting promotions: date, contact, shop and product lines, each marked
 * Required. It is built either empty for binding or from a domain Purchase.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.SharedDto
{
    public class PurchaseDto
    {
        [Required]
        [Description("Дата совершения покупки")]
        public System.DateTime Date { get; set; }

        [Required]
        [Description("ID контака")]
        public System.Guid ContactId { get; set; }

        [Required]
        [Description("ID точки продажи")]
        public System.Guid ShopId { get; set; }

        [Required]
        [Description("Список продуктов")]
        public ProductDto[] Products { get; set; }

        public PurchaseDto()
        {
        }

        /// <summary>
        /// Copies only Ids and values, so the purchase's Contact, Shop and each line's Product must
        /// be loaded and not null.
        /// </summary>
        public PurchaseDto(Purchase purchase)
        {
            this.ContactId = purchase.Contact.Id;
            this.Date = purchase.Date;
            // Each line keeps its Index, so discounts computed later can be matched back to it.
            this.Products = purchase.Products.Select(x => new ProductDto
            {
                Amount = x.Amount,
                Id = x.Product.Id,
                Index = x.Index,
                Price = x.Price,
                ProductCode = x.Product.Code,
                Quantity = x.Quantity
            }).ToArray();
            this.ShopId = purchase.Shop.Id;
        }
    }
}
