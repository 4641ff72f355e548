/*
 * A shop picked for testing: its id, name and code.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public class ShopDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }
}
