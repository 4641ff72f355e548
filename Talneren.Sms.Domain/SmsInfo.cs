/*
 * Holds one SMS message's id, sender name, phone, text and date, all set by the constructor, and
 * lets a send outcome be attached later.
 */
using System;

namespace Talneren.Sms.Domain
{
    public class SmsInfo
    {
        public SmsInfo(Guid id, string senderName, string phone, string text, DateTime date)
        {
            Id = id;
            SenderName = senderName;
            Phone = phone;
            Text = text;
            Date = date;
        }

        public Guid Id { get; protected set; }

        public string SenderName { get; protected set; }

        public string Phone { get; protected set; }

        public string Text { get; protected set; }

        public DateTime Date { get; protected set; }

        /// <summary>
        /// Stays null from construction until SetResult is called.
        /// </summary>
        public SendSmsResult Result { get; protected set; }

        /// <summary>
        /// Each call replaces any earlier result, and passing null clears it.
        /// </summary>
        public void SetResult(SendSmsResult sendSmsResult)
        {
            Result = sendSmsResult;
        }
    }
}
