/*
 * Read model for one push returned by the push query. Id is the stored push id rendered as a
 * string, and Result is the stored send outcome.
 */
using System;
using System.ComponentModel;
using Talneren.Push.Domain;

namespace Talneren.Push.Application.Queries.Push
{
    public class PushInfoDto
    {
        [Description("Идентификатор Push")] public string Id { get; set; }

        [Description("Дата/время отправки Push")]
        public DateTime Date { get; set; }

        [Description("Текст")] public string Text { get; set; }

        [Description("Телефон получателя")] public string Phone { get; set; }

        [Description("Результат отправки")] public SendPushResult Result { get; set; }
    }
}
