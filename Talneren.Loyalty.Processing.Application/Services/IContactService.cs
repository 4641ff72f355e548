/*
 * Finds a contact from client info within a brand. The GetOrCreate variant also takes a shop, and
 * both report failure through a Result.
 */
using Talneren.Common;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Application.SharedDto;

namespace Talneren.Loyalty.Processing.Application.Services
{
    public interface IContactService
    {
        Result<Contact> GetContact(ClientInfoDto client, Brand brandResultValue);
        Result<Contact> GetOrCreateContact(ClientInfoDto client, Brand brandResultValue, Shop shop);
    }
}
