/*
 * Reply to a confirm call: the IProcessingResponse envelope plus the bonuses charged, each with
 * its promotion, amount and bonus type code and name.
 */
using System.Net;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public class ConfirmResultDto : IProcessingResponse
    {
        public ConfirmData Data { get; set; }
        public bool Success { get; set; }
        public string Error { get; set; }
        public HttpStatusCode ErrorCode { get; set; }
    }

    public class ConfirmData
    {
        public ChargeDto[] ChargedBonuses { get; set; }
    }

    public class ChargeDto
    {
        public PromoDto Promotion { get; set; }
        public double Amount { get; set; }
        public string Type { get; set; }
        public string TypeName { get; set; }
    }
}
