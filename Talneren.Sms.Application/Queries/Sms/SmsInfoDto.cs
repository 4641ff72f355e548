/*
 * Flat read model of one stored SMS that the list query fills; each Description attribute gives a
 * field its Russian label.
 */
using System;
using System.ComponentModel;
using Talneren.Sms.Domain;

namespace Talneren.Sms.Application.Queries.Sms
{
    public class SmsInfoDto
    {
        [Description("Идентификатор Sms")]
        public string Id { get; set; }

        [Description("Дата/время отправки Sms")]
        public DateTime Date { get; set; }

        [Description("Имя отправителя")]
        public string SenderName { get; set; }

        [Description("Текст")]
        public string Text { get; set; }

        [Description("Телефон получателя")]
        public string Phone { get; set; }

        [Description("Результат отправки")]
        public SendSmsResult Result { get; set; }
    }
}
