/*
 * Contract for sending one push with service credentials and reporting the result.
 */
using Talneren.Push.Domain;

namespace Talneren.Push.Application.Services
{
    public interface IPushService
    {
        SendPushResult SendPush(string login,
            string password, PushInfo pushInfo);
    }
}
