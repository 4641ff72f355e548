/*
 * Carries a new brand's identifier, code, name and money-to-bonus-point ratio, plus its SMS sender
 * names and templates for the cash box and the personal area.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Brand
{
    public class BrandCreatedEvent : EntityIntegrationEvent
    {
        public Guid BrandId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Typed as double, so the ratio can be fractional, such as 0.5.
        /// </summary>
        public double MoneyToBonusPointRatio { get; set; }
        public string CashBoxSmsSenderName { get; set; }
        public string CashBoxSmsTemplate { get; set; }
        public bool NeedSendSmsFromCashBox { get; set; }
        public string PersonalAreaSmsSenderName { get; set; }
        public string PersonalAreaSmsTemplate { get; set; }
    }
}
