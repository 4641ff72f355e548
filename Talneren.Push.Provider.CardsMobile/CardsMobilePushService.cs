/*
 * Sends a push notification over HTTP: SendPush maps a PushInfo onto the nested request DTOs
 * below, serializes them to JSON and posts them with HTTP Basic credentials built from the login
 * and password. Errors come back inside the returned SendPushResult instead of being thrown.
 */
using System;
using System.Net;
using System.Text;
using System.Text.Json;
using Talneren.Push.Application;
using Talneren.Push.Application.Client;
using Talneren.Push.Application.Services;
using Talneren.Push.Domain;

namespace Talneren.Push.Provider.CardsMobile
{
    [PushProvider("CardsMobile")]
    public class CardsMobilePushService : IPushService
    {
        private readonly IWebClient _webClient;
        private const string Url = "https://api.cardsmobile.ru/push/delivery";
        
        public CardsMobilePushService(IWebClient webClient)
        {
            _webClient = webClient;
        }

        public SendPushResult SendPush(string login, string password, PushInfo pushInfo)
        {
            try
            {
                // Basic credentials are the Base64 of "login:password"; for example, login "a" and
                // password "b" give "YTpi".
                var token = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{login}:{password}"));
                var headers = new WebHeaderCollection {{"Authorization", $"Basic {token}"}};
                // long.Parse throws when the phone is null or not an integer, and the catch turns
                // that into a failed result.
                var requestDto = new CardsMobilePushRequestDto
                {
                    PushType = pushInfo.Type,
                    msisdn = long.Parse(pushInfo.Phone),
                    Payload = new PayloadDto
                    {
                        Title = pushInfo.Title, 
                        Message = pushInfo.Text,
                        DeepLink = new DeepLinkDto
                        {
                            Target = "card"
                        }
                    }
                };
                var request = JsonSerializer.Serialize(requestDto);
                // The response is never inspected, so success only means that Post returned
                // without throwing.
                _webClient.Post(Url, request, headers);
                return new SendPushResult {Success = true};
            }
            catch (Exception e)
            {
                return new SendPushResult {Success = false, ErrorFromException = e.Message};
            }
        }
    }

    public class CardsMobilePushRequestDto
    {
        public string PushType { get; set; }
        /// <summary>
        /// By default System.Text.Json keeps declared property names, so this is sent as "msisdn"
        /// while the other properties stay PascalCase.
        /// </summary>
        public long msisdn { get; set; }
        public PayloadDto Payload { get; set; }
    }

    public class PayloadDto
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public DeepLinkDto DeepLink { get; set; }
    }

    public class DeepLinkDto
    {
        public string Target { get; set; }
    }
}
