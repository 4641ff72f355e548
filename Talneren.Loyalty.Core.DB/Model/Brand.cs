/*
 * Holds a brand's code and its SMS settings, one set for messages sent from the cash box and one
 * general set. Constructors assign Id and Code, then route the SMS fields through UpdateSettings,
 * so construction and later edits assign them the same way.
 */
using System;

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// A Brand has settings to SMS.
    /// </summary>
    public class Brand : BaseEntity
    {
        public string Code { get; set; }
        public string? CashBoxSmsSenderName { get; protected set; }
        public string? CashBoxSmsTemplate { get; protected set; }
        public bool NeedSendSmsFromCashBox { get; protected set; }
        public string? SmsSenderName { get; protected set; }
        public string? SmsTemplate { get; protected set; }

        /// <summary>
        /// This overload leaves SmsSenderName and SmsTemplate null.
        /// </summary>
        public Brand(Guid id, string code, string? cashBoxSmsSenderName, string? cashBoxSmsTemplate, bool needSendSmsFromCashBox)
        {
            Id = id;
            Code = code;
            UpdateSettings(cashBoxSmsSenderName, cashBoxSmsTemplate, needSendSmsFromCashBox);
        }

        /// <summary>
        /// Takes non-nullable general SMS values but forwards them to the overload that accepts
        /// null.
        /// </summary>
        public Brand(Guid id, string code, string? cashBoxSmsSenderName, string? cashBoxSmsTemplate, bool needSendSmsFromCashBox, string smsSenderName, string smsTemplate)
        {
            Id = id;
            Code = code;
            UpdateSettings(cashBoxSmsSenderName, cashBoxSmsTemplate, needSendSmsFromCashBox, smsSenderName, smsTemplate);
        }

        /// <summary>
        /// Changes only the cash-box settings; SmsSenderName and SmsTemplate keep their current
        /// values.
        /// </summary>
        public void UpdateSettings(string? cashBoxSmsSenderName, string? cashBoxSmsTemplate, bool needSendSmsFromCashBox)
        {
            CashBoxSmsSenderName = cashBoxSmsSenderName;
            CashBoxSmsTemplate = cashBoxSmsTemplate;
            NeedSendSmsFromCashBox = needSendSmsFromCashBox;
        }

        /// <summary>
        /// Overwrites all five settings, so passing null clears the general SMS sender and
        /// template.
        /// </summary>
        public void UpdateSettings(string? cashBoxSmsSenderName, string? cashBoxSmsTemplate, bool needSendSmsFromCashBox, string? smsSenderName, string? smsTemplate)
        {
            CashBoxSmsSenderName = cashBoxSmsSenderName;
            CashBoxSmsTemplate = cashBoxSmsTemplate;
            NeedSendSmsFromCashBox = needSendSmsFromCashBox;
            SmsSenderName = smsSenderName;
            SmsTemplate = smsTemplate;
        }
    }
}
