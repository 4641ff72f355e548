/*
 * Request body for confirming a purchase at processing: client, date, shop code, product lines,
 * payments, promo codes and a testing flag. Newtonsoft.Json writes both Id and ProductCode under
 * the name Code.
 */
using System;
using Newtonsoft.Json;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public class ConfirmDto
    {
        [JsonProperty("Code")] // Processing's ConfirmCommand names the purchase id Code
        public string Id { get; set; }
        public ClientInfoDto Client { get; set; }
        public DateTime Date { get; set; }
        public string ShopCode { get; set; }
        public ProductDto[] Products { get; set; }
        public PaymentDto[] Payments { get; set; }
        /// <summary>
        /// Promo codes travel as plain strings here, not as PromoCodeDto objects.
        /// </summary>
        public string[] PromoCodes { get; set; }
        public bool IsTesting { get; set; }
    }

    public class ClientInfoDto
    {
        /// <summary>
        /// The client id is a string here, unlike the Guid in ContactDto.
        /// </summary>
        public string Id { get; set; }
    }

    public class PaymentDto
    {
        public PaymentType Type { get; set; }
        /// <summary>
        /// Amount paid with this payment type; PaymentType is an enum, so it is serialized as its
        /// number unless a converter says otherwise.
        /// </summary>
        public double Amount { get; set; }
    }

    public class ProductDto
    {
        public int Index { get; set; }
        [JsonProperty("Code")] // and the product code Code
        public string ProductCode { get; set; }
        public double Price { get; set; }
        public double Quantity { get; set; }
        public double Amount { get; set; }
    }
}
