/*
 * Holds the name and fixed Guid of the API source.
 */
namespace Talneren.Loyalty.Core.Application.Constants;

public static class GetApiSource
{
    public const string Name = "api";
    public static readonly System.Guid Id = new System.Guid("7119ff8b-24bc-4ed6-97b9-b5b632278c2e");
}
