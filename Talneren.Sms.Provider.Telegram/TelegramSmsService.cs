/*
 * Sends an SMS as a Telegram bot message. The login is used as the chat id and the password as the
 * bot token. The request goes through a SOCKS5 proxy on the local machine.
 */
using System;
using MihaZupan;
using Talneren.Sms.Application;
using Talneren.Sms.Application.Client;
using Talneren.Sms.Application.Services;
using Talneren.Sms.Domain;

namespace Talneren.Sms.Provider.Telegram
{
    [SmsProvider("Telegram")]
    public class TelegramSmsService : ISmsService
    {
        private readonly IWebClient _webClient;

        public TelegramSmsService(IWebClient webClient)
        {
            _webClient = webClient;
        }

        public SendSmsResult SendSms(string login, string password, SmsInfo smsInfo)
        {
            try
            {
                var proxy = new HttpToSocks5Proxy("127.0.0.1", 9050);
                // Puts the bracketed phone number on its own first line, so phone 123 and text Hi
                // become "[123]\nHi".
                string text = "[" + smsInfo.Phone + "]\n" + smsInfo.Text;
                var response = _webClient.SendRequest("https://api.telegram.org/bot" + password+ "/sendMessage?chat_id=" + login+ "&text=" + Uri.EscapeDataString(text), null, proxy);
                // Success is judged by a plain substring match on the response body, and any other
                // body is returned unchanged as the error.
                if (response.Contains("\"ok\":true"))
                    return new SendSmsResult { Success = true };
                return new SendSmsResult { Success = false, ErrorFromResponse = response };
            }
            catch (Exception e)
            {
                return new SendSmsResult { Success = false, ErrorFromException = e.Message };
            }
        }
    }
}
