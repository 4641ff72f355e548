/*
 * Contract for sending one SMS with given credentials and returning the result stored with it.
 */
using Talneren.Sms.Domain;

namespace Talneren.Sms.Application.Services
{
    public interface ISmsService
    {
        SendSmsResult SendSms(string login, string password, SmsInfo smsInfo);
    }
}
