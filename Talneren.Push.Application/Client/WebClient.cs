/*
 * Performs blocking HTTP GET and POST calls through WebRequest and returns the whole response body
 * as text. Both methods build a request, merge any caller headers into it, and read the response
 * to the end. Post also writes a UTF-8 JSON body first.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Talneren.Push.Application.Client
{
    public class WebClient : IWebClient
    {
        public string Get(string url, WebHeaderCollection? headers = null)
        {
            var result = string.Empty;

            // For HTTP URLs, GetResponse throws WebException on error status codes, so callers get
            // an exception rather than an error body.
            var request = WebRequest.Create(url);

            if (headers != null)
                request.Headers.Add(headers);

            using (var response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream ?? throw new InvalidOperationException()))
            {
                result = reader.ReadToEnd();
            }

            return result;
        }

        public string Post(string url, string data, WebHeaderCollection? headers = null)
        {
            var result = string.Empty;
            var request = WebRequest.Create(url);
            request.Method = "POST";
            // ContentLength must be the byte count, not the character count; for example, "é" is
            // one character but two UTF-8 bytes.
            var dataArray = Encoding.UTF8.GetBytes(data);
            // The content type is always JSON, whatever text the caller passes in data.
            request.ContentType = "application/json";
            request.ContentLength = dataArray.Length;

            if (headers != null)
                request.Headers.Add(headers);

            // The body has to be written before GetResponse is called, which sends the request and
            // reads the reply.
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(dataArray, 0, dataArray.Length);
                requestStream.Close();
            }

            using (var response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream ?? throw new InvalidOperationException()))
            {
                result = reader.ReadToEnd();
            }

            return result;
        }
    }
}
