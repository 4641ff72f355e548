/*
 * Sends one SMS through Rapporto by packing the credentials and message fields into a single
 * request URL, sending it through the injected web client, and turning the reply into a
 * SendSmsResult.
 */
using System;
using Talneren.Sms.Application;
using Talneren.Sms.Application.Client;
using Talneren.Sms.Application.Services;
using Talneren.Sms.Domain;

namespace Talneren.Sms.Rapporto
{
    [SmsProvider("Rapporto")]
    public class RapportoSmsService : ISmsService
    {
        private readonly IWebClient _webClient;

        public RapportoSmsService(IWebClient webClient)
        {
            _webClient = webClient;
        }

        public SendSmsResult SendSms(string login, string password, SmsInfo smsInfo)
        {
            var url = GetUrl(login, password, smsInfo);

            try
            {
                var response = _webClient.SendRequest(url);

                // A plain substring test, so any response containing "OK" anywhere is treated as
                // success.
                if (response.Contains("OK"))
                {
                    return new SendSmsResult { Success = true };
                }

                return new SendSmsResult { Success = false, ErrorFromResponse = response };
            }
            catch (Exception ex)
            {
                // Only the request is guarded: a thrown exception becomes a failed result instead
                // of reaching the caller.
                return new SendSmsResult { Success = false, ErrorFromException = ex.Message };
            }
        }

        private string GetUrl(string login, string password, SmsInfo smsInfo)
        {
            // The login fills both the path segment and serviceId. Null fields become empty
            // strings, and each value is percent-escaped so spaces or '&' in the text cannot split
            // the query.
            var url =
                $"https://lk.rapporto.ru:9080/{Uri.EscapeDataString(login ?? "")}?serviceId={Uri.EscapeDataString(login ?? "")}&pass={Uri.EscapeDataString(password ?? "")}&source={Uri.EscapeDataString(smsInfo.SenderName ?? "")}&message={Uri.EscapeDataString(smsInfo.Text ?? "")}&clientId={Uri.EscapeDataString(smsInfo.Phone ?? "")}";
            return url;
        }
    }
}
