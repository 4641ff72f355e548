/*
 * Sends a request through WebRequest, optionally with a proxy and extra headers, and returns the
 * whole response body as text; the response, its stream and the reader are disposed even when
 * reading throws.
 */
using System;
using System.IO;
using System.Net;

namespace Talneren.Sms.Application.Client
{
    public class WebClient : IWebClient
    {
        public string SendRequest(string url, WebHeaderCollection headers = null, IWebProxy proxy = null)
        {
            var request = WebRequest.Create(url);

            if (proxy != null)
            {
                request.Proxy = proxy;
            }

            if (headers != null)
            {
                request.Headers.Add(headers);
            }

            using (var objResponse = request.GetResponse())
            {
                using (var responseStream = objResponse.GetResponseStream())
                {
                    // A null response stream becomes an InvalidOperationException instead of
                    // reaching StreamReader.
                    using (var sr = new StreamReader(responseStream ?? throw new InvalidOperationException()))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }
    }
}
