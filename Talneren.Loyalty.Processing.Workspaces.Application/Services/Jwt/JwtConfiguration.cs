/*
 * Plain holder for the signing key, expiry value, issuer and audience that are used to build token
 * validation.
 */
using Microsoft.IdentityModel.Tokens;

namespace Talneren.Loyalty.Processing.Workspaces.Application.Services.Jwt
{
    public class JwtConfiguration
    {
        public SecurityKey Key { get; set; }
        public int Expires { get; set; }
        public string Issuer { get; set; }
        public string Audience { get; set; }
    }
}
