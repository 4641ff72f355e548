/*
 * Whether a set benefit applies once per purchase or for every set.
 */
namespace Talneren.Loyalty.Processing.Domain.Benefits
{
    public enum SetUsingType
    {
        OnceForPurchase = 0,

        ForEverySet = 1
    }
}
