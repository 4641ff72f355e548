/*
 * Contract for simple HTTP calls that return the response body as a string.
 */
using System.Net;

namespace Talneren.Push.Application.Client
{
    public interface IWebClient
    {
        string Get(string url, WebHeaderCollection? headers = null);
        string Post(string url, string data, WebHeaderCollection? headers = null);
    }
}
