/*
 * Holds the code and fixed Guid of the default brand.
 */
namespace Talneren.Loyalty.Core.Application.Constants;

public static class DefaultBrand
{
    public const string Code = "default";
    public static readonly System.Guid Id = System.Guid.Parse("fa2e8409-c20e-464b-a034-16024a39a3d7");
}
