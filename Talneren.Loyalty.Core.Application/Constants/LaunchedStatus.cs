/*
 * Holds the name and fixed Guid of the launched status.
 */
namespace Talneren.Loyalty.Core.Application.Constants;

public static class LaunchedStatus
{
    public const string Name = "Launched";
    public static readonly System.Guid Id = new System.Guid("1FC574D2-6721-4D62-8B6A-C6B4B03C0C45");
}
