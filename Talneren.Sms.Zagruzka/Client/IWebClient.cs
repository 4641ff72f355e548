/*
 * Contract for fetching a URL and returning its response body as text.
 */
namespace Talneren.Sms.Zagruzka.Client
{
    public interface IWebClient
    {
        string SendRequest(string url);
    }
}
