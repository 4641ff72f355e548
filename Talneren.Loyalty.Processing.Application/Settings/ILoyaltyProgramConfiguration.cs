/*
 * Reads typed loyalty program settings by id and writes them as strings.
 */
namespace Talneren.Loyalty.Processing.Application.Settings
{
    public interface ILoyaltyProgramConfiguration
    {
        T GetValue<T>(string id);

        void SetValue(string id, string value);
    }
}
