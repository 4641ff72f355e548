/*
 * Holds a source name and its fixed Guid as shared constants.
 */
namespace Talneren.Loyalty.Core.Application.Constants;

public static class GetCreatioSource
{
    public const string Name = "Creatio";
    public static readonly System.Guid Id = new System.Guid("27b8c2d5-39af-4ee7-bd04-5c5dad2480ad");
}
