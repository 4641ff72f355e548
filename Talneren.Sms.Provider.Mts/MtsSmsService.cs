/*
 * Sends one SMS over HTTP and turns the outcome into a SendSmsResult. SendSms builds a query URL
 * from the phone, text and sender name, adds the password as a bearer token, and hands both to the
 * injected web client. The response text decides success, and exceptions are also returned as
 * results.
 */
using System;
using System.Net;
using Talneren.Sms.Application;
using Talneren.Sms.Application.Client;
using Talneren.Sms.Application.Services;
using Talneren.Sms.Domain;

namespace Talneren.Sms.Provider.Mts
{
    [SmsProviderAttribute("MTS")]
    public class MtsSmsService: ISmsService
    {
        private readonly IWebClient _webClient;
        private const string SendMessageUrl = "https://api.mcommunicator.ru/m2m/m2m_api.asmx/SendMessage";
        
        public MtsSmsService(IWebClient webClient)
        {
            _webClient = webClient;
        }
        
        public SendSmsResult SendSms(string login, string password, SmsInfo smsInfo)
        {
            try
            {
                var url = GetUrl(smsInfo.Phone, smsInfo.Text, smsInfo.SenderName);

                // The password parameter is sent as the bearer token in the Authorization header.
                var headers = new WebHeaderCollection()
                {
                    {"Authorization", "Bearer " + password}
                };

                var response = _webClient.SendRequest(url, headers);

                // Only the substring "long" anywhere in the response counts as success. Any other
                // text is returned as ErrorFromResponse.
                if (response.Contains("long"))
                {
                    return new SendSmsResult() {Success = true};
                }
                else
                {
                    return new SendSmsResult() {Success = false, ErrorFromResponse = response};

                }
            }
            catch (Exception e)
            {
                // Any exception, including one from a null smsInfo, is caught and returned through
                // ErrorFromException instead of being rethrown.
                return new SendSmsResult() {Success = false, ErrorFromException = e.Message};
            }
            
        }

        /// <summary>
        /// Null values become empty parameters. Escaping keeps spaces or ampersands in the values
        /// from splitting the query, so "a b&amp;c" becomes "a%20b%26c".
        /// </summary>
        private string GetUrl(string phone, string message, string senderName)
        {
            // https://api.mcommunicator.ru/m2m/m2m_api.asmx/SendMessage?msid={номер телефона}&message={текст}&naming={имя отправителя}
            return $"{SendMessageUrl}?msid={Uri.EscapeDataString(phone ?? string.Empty)}&message={Uri.EscapeDataString(message ?? string.Empty)}&naming={Uri.EscapeDataString(senderName ?? string.Empty)}";
        }
    }
}
