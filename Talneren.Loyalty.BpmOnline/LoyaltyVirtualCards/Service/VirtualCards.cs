// LoyaltyVirtualCards services that the BpmOnline Startup registers and nothing calls: they exist with what their
// registration needs and nothing more.
namespace Talneren.Loyalty.LoyaltyVirtualCards.Service.GooglePay
{
    /// <summary>
    /// Has no members: its registration needs only the interface and class pair. A member added
    /// here must also be added to the class.
    /// </summary>
    public interface IGooglePayService
    {
    }

    public class GooglePayService : IGooglePayService
    {
    }
}

namespace Talneren.Loyalty.LoyaltyVirtualCards.Service.AppleWallet
{
    public interface IAppleWalletService
    {
    }

    public class AppleWalletService : IAppleWalletService
    {
    }
}

namespace Talneren.Loyalty.LoyaltyVirtualCards.Service.GenerateCard
{
    public interface IGenerateCardService
    {
    }

    public class GenerateCardService : IGenerateCardService
    {
    }
}
