/*
 * Produces a random numeric code returned as a string.
 */
namespace Talneren.Loyalty.Processing.Application.Services.GenerateNumberService
{
    public interface IGenerateNumberService
    {
        string GenerateRandomNumber();
    }
}
