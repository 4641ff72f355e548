/*
 * Gives the current workspace id. A value set by SetWorkspaceId takes precedence; otherwise the
 * workspace_id claim of the current HTTP user is parsed.
 */
using Microsoft.AspNetCore.Http;
using Talneren.Loyalty.Processing.Workspaces.Domain.Interfaces;
using System;
using System.Linq;

namespace Talneren.Loyalty.Processing.WebApi.Infrastructure
{
    public class WorkspaceProvider : IWorkspaceProvider
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private Guid? _workspaceId;

        public WorkspaceProvider(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
            _workspaceId = null;
        }

        public void SetWorkspaceId(Guid workspaceId)
        {
            _workspaceId = workspaceId;
        }

        public Guid? GetCurrentWorkspaceId()
        {
            if (_workspaceId is not null)
            {
                return _workspaceId;
            }
            var claim = _httpContextAccessor.HttpContext.User.Claims
                .FirstOrDefault(x => x.Type == "workspace_id");
            // The parsed id is stored in _workspaceId, so later calls skip the claim lookup. When
            // there is no claim, the method returns null and caches nothing.
            return claim is null ? null : _workspaceId = new Guid(claim.Value);
        }
    }
}
