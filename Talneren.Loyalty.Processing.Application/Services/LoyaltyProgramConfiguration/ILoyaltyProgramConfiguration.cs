/*
 * String-keyed indexer for reading and writing loyalty program settings.
 */
namespace Talneren.Loyalty.Processing.Application.Services.LoyaltyProgramConfiguration
{
    public interface ILoyaltyProgramConfiguration
    {
        string this[string id] { get; set; }
    }
}
