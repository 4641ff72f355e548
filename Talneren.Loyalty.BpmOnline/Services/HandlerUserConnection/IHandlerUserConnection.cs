/*
 * Exposes a read-only SystemUserConnection from the platform core.
 */
using Terrasoft.Core;

namespace Talneren.Loyalty.BpmOnline.Services.HandlerUserConnection
{
    public interface IHandlerUserConnection
    {
        SystemUserConnection UserConnection { get; }
    }
}
