/*
 * A promotion reference, holding its id and name.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public class PromoDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
