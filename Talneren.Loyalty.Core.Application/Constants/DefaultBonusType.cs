/*
 * Holds the code and fixed Guid of the default bonus type.
 */
namespace Talneren.Loyalty.Core.Application.Constants;

public static class DefaultBonusType
{
    public const string Code = "main";
    public static readonly System.Guid Id = System.Guid.Parse("68a2d90c-a55d-4921-a0d6-562202d3810d");
}
