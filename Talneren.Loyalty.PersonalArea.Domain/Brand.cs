/*
 * A brand with a code plus an SMS sender name and template; the constructor routes through
 * UpdateSettings, so creation and later updates assign both settings the same way.
 */
using System;

namespace Talneren.Loyalty.PersonalArea.Domain
{
    public class Brand : BaseEntity
    {
        public string Code { get; set; }

        public string SmsSenderName { get; protected set; }

        public string SmsTemplate { get; protected set; }

        public Brand(Guid id, string code, string smsSenderName, string smsTemplate)
        {
            Id = id;
            Code = code;
            UpdateSettings(smsSenderName, smsTemplate);
        }

        public void UpdateSettings(string smsSenderName, string smsTemplate)
        {
            SmsSenderName = smsSenderName;
            SmsTemplate = smsTemplate;
        }

        protected Brand() { }
    }
}
