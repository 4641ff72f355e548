/*
 * Produces a random number and returns it as a string.
 */
namespace Talneren.Loyalty.PersonalArea.Application.Services.GenerateNumberService
{
    public interface IGenerateNumberService
    {
        string GenerateRandomNumber();
    }
}
