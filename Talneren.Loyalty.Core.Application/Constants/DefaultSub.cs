/*
 * Holds the code and fixed Guid of the default subscription type.
 */
namespace Talneren.Loyalty.Core.Application.Constants;

public static class DefaultSubscriptionType
{
    public const string Code = "Info";
    public static readonly System.Guid Id = System.Guid.Parse("BB1324D5-C18A-473A-8515-B65309F70EE2");

}
