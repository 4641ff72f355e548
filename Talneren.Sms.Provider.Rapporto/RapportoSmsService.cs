/*
 * Sends one SMS as a single HTTPS GET whose query string carries the credentials, sender, text and
 * phone, and turns the reply or any thrown exception into a SendSmsResult.
 */
using System;
using Talneren.Sms.Application;
using Talneren.Sms.Application.Client;
using Talneren.Sms.Application.Services;
using Talneren.Sms.Domain;

namespace Talneren.Sms.Provider.Rapporto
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
            // The URL is built outside the try, so a null smsInfo throws to the caller instead of
            // becoming a failed result.
            string url = GetUrl(login, password, smsInfo);
            try
            {
                
                string result = _webClient.SendRequest(url, null, null);
                // Any reply containing "OK" counts as success, and any other reply is returned
                // verbatim as the error.
                if (result.Contains("OK"))
                {
                    return new SendSmsResult { Success = true };
                }

                return new SendSmsResult { Success = false, ErrorFromResponse =result };
            }
            catch (Exception e)
            {
                return new SendSmsResult { Success = false, ErrorFromException = e.Message };
            }
        }

        private string GetUrl(string login, string password, SmsInfo smsInfo)
        {
            // The login appears twice: unescaped as the path segment and escaped as serviceId.
            return "https://lk.rapporto.ru:9080/" + login
                + "?serviceId=" + Encode(login)
                + "&pass=" + Encode(password)
                + "&source=" + Encode(smsInfo.SenderName)
                + "&message=" + Encode(smsInfo.Text)
                + "&clientId=" + Encode(smsInfo.Phone);
        }

        private static string Encode(string value)
        {
            // Null fields become empty parameters, so a null SenderName yields "source=", because
            // EscapeDataString throws on null.
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
