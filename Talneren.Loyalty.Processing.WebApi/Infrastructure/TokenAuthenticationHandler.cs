/*
 * Authenticates a request by matching the Authorization header's parameter against the AUTH_KEY
 * setting. The X-Workspace header must also parse as a GUID. On success the principal carries a
 * single workspace_id claim, which WorkspaceProvider reads to pick the request's workspace. Every
 * failure returns the same message.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace Talneren.Loyalty.Processing.WebApi.Infrastructure
{
    public class TokenAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        private readonly IConfiguration _configuration;

        public TokenAuthenticationHandler(
            IOptionsMonitor<AuthenticationSchemeOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock,
            IConfiguration configuration) : base(options, logger, encoder, clock)
        {
            _configuration = configuration;
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // TryParse fails when the header is missing or malformed.
            if (!AuthenticationHeaderValue.TryParse(Request.Headers["Authorization"], out var authorizationHeader))
            {
                return Task.FromResult(AuthenticateResult.Fail("Invalid Authorization Header"));
            }
            // Only the parameter is compared; the scheme is never checked. For "Bearer abc" the
            // parameter is "abc". A header with a scheme only has a null parameter and is
            // rejected.
            if (authorizationHeader.Parameter is not null && _configuration["AUTH_KEY"] == authorizationHeader.Parameter
                && System.Guid.TryParse(Request.Headers["X-Workspace"], out _))
            {
                // The claim holds the raw header text rather than a normalised GUID;
                // WorkspaceProvider parses it again.
                var workspaceIdStr = Request.Headers["X-Workspace"];
                var claims = new[] { new Claim("workspace_id", workspaceIdStr) };
                var identity = new ClaimsIdentity(claims, Scheme.Name);
                var principal = new ClaimsPrincipal(identity);
                var ticket = new AuthenticationTicket(principal, Scheme.Name);

                return Task.FromResult(AuthenticateResult.Success(ticket));
            }

            return Task.FromResult(AuthenticateResult.Fail("Invalid Authorization Header"));
        }
    }
}
