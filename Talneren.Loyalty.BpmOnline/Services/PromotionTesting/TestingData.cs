/*
 * Sample purchase context from GetTestingDataService: contact, shop, optional promo code, start
 * time as a DateTime and as an O-format string, and the first payment form and delivery method.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public class TestingData
    {
        public ContactDto Client { get; set; }
        public ShopDto Shop { get; set; }
        public PromoCodeDto PromoCode { get; set; }
        public DateTime Time { get; set; }
        public string TimeString { get; set; }

        public string PaymentForm { get; set; }
        public string DeliveryMethod { get; set; }
    }
}
