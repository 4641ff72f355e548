/*
 * Sends an SMS through an HTTP gateway. It builds a URL that carries the credentials, sender, text
 * and phone number, then sends it through the injected web client. The reply, or any exception
 * from the request, becomes a SendSmsResult. GetUrl uses Encode to escape each query value.
 */
using Talneren.Sms.Application;
using Talneren.Sms.Application.Client;
using Talneren.Sms.Application.Services;
using Talneren.Sms.Domain;
using System;

namespace Talneren.Sms.Provider.Zagruzka
{
    /// <summary>
    /// Provider ZAGRUZKA.COM
    /// </summary>
    [SmsProvider("Zagruzka")]
    public class ZagruzkaSmsService : ISmsService
    {
        private readonly IWebClient _webClient;

        public ZagruzkaSmsService(IWebClient webClient)
        {
            _webClient = webClient;
        }

        public SendSmsResult SendSms(string login, string password, SmsInfo smsInfo)
        {
            var url = GetUrl(login, password, smsInfo);

            try
            {
                var response = _webClient.SendRequest(url, null, null);

                // Any reply containing the case-sensitive substring "OK" counts as success; any
                // other reply text is returned as the error.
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
            catch (Exception ex)
            {
                // A failure from the request becomes a failed result carrying the exception
                // message instead of propagating to the caller.
                return new SendSmsResult
                {
                    Success = false,
                    ErrorFromException = ex.Message
                };
            }
        }

        private string GetUrl(string login, string password, SmsInfo smsInfo)
        {
            // The login appears twice, raw as the path segment and escaped as serviceId.
            return $"https://lk.zagruzka.com:9080/{login}?serviceId={Encode(login)}&pass={Encode(password)}&source={Encode(smsInfo.SenderName)}&message={Encode(smsInfo.Text)}&clientId={Encode(smsInfo.Phone)}";
        }

        private static string Encode(string value)
        {
            // A null value becomes an empty parameter instead of an exception; for example, "a b"
            // becomes "a%20b".
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
