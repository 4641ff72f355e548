/*
 * Holds a settable current workspace id; reading it may return no id.
 */
using System;

namespace Talneren.Loyalty.Processing.Workspaces.Domain.Interfaces
{
    public interface IWorkspaceProvider
    {
        void SetWorkspaceId(Guid workspaceId);
        Guid? GetCurrentWorkspaceId();
    }
}
