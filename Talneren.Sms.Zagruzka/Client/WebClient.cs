/*
 * Requests the URL via WebRequest and reads the whole response body as one string; response,
 * stream and reader are all disposed before returning.
 */
using System;
using System.IO;
using System.Net;

namespace Talneren.Sms.Zagruzka.Client
{
    public class WebClient : IWebClient
    {
        public string SendRequest(string url)
        {
            string responseFromServer;
            using (var response = WebRequest.Create(url).GetResponse())
            {
                using (var dataStream = response.GetResponseStream())
                {
                    // A null stream throws InvalidOperationException instead of reaching the
                    // reader.
                    using (var reader = new StreamReader(dataStream ?? throw new InvalidOperationException()))
                    {
                        responseFromServer = reader.ReadToEnd();
                    }
                }
            }

            return responseFromServer;
        }
    }
}
