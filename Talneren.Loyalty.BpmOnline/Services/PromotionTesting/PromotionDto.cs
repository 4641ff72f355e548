/*
 * Internal holder for what LoadPromotion reads: the local start date with its time added, and the
 * decoded payment form and delivery method lists.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    class PromotionDto
    {
        public DateTime StartDate { get; set; }
        public string[] PaymentForms { get; set; }
        public string[] DeliveryMethods { get; set; }
    }
}
