/*
 * Sends an SMS by encoding credentials and message fields into a query URL, requesting it through
 * the injected IWebClient, and mapping the outcome to a SendSmsResult. The response text decides
 * success, and any exception from the request becomes a failed result carrying its message.
 */
using System;
using Talneren.Sms.Application.Services;
using Talneren.Sms.Domain;
using Talneren.Sms.Zagruzka.Client;

namespace Talneren.Sms.Zagruzka
{
    public class ZagruzkaSmsService : ISmsService
    {
        private readonly IWebClient _webClient;

        public ZagruzkaSmsService(IWebClient webClient)
        {
            _webClient = webClient;
        }

        public SendSmsResult SendSms(string login, string password, SmsInfo smsInfo)
        {
            // Built outside the try, so a null smsInfo throws to the caller rather than becoming a
            // failed result.
            var url = GetUrl(login, password, smsInfo);
            try
            {
                // A null response makes Contains throw, which the catch turns into
                // ErrorFromException.
                var response = _webClient.SendRequest(url);
                //Если в ответе нет слова OK, то sms не отправилось и возвращается сообщение об ошибке.
                if (response.Contains("OK"))
                {
                    return new SendSmsResult
                    {
                        Success = true
                    };
                }

                return new SendSmsResult
                {
                    Success = false,
                    ErrorFromResponse = response
                };
            }
            catch (Exception e)
            {
                return new SendSmsResult
                {
                    Success = false,
                    ErrorFromException = e.Message
                };
            }
        }

        private string GetUrl(string login, string password, SmsInfo smsInfo)
        {
            // Null fields become empty strings and every value is percent-escaped, e.g. Phone "+7
            // 900" becomes "%2B7%20900".
            return $"https://lk.zagruzka.com:9080/{Uri.EscapeDataString(login ?? "")}?serviceId={Uri.EscapeDataString(login ?? "")}&pass={Uri.EscapeDataString(password ?? "")}&source={Uri.EscapeDataString(smsInfo.SenderName ?? "")}&message={Uri.EscapeDataString(smsInfo.Text ?? "")}&clientId={Uri.EscapeDataString(smsInfo.Phone ?? "")}";
        }
    }
}
