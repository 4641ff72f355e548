/*
 * Issues signed JWTs from a JwtConfiguration. Each token carries the given id and name as claims,
 * the configured issuer and audience, and an expiry the configured number of seconds from now. It
 * is signed with HMAC-SHA256 over the symmetric key.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;

namespace Talneren.Common.WebApi.JWT
{
    public class JwtGenerateTokenService
    {
        private readonly JwtConfiguration _config;

        public JwtGenerateTokenService(JwtConfiguration config)
        {
            _config = config;
        }

        public string GenerateToken(Guid id, string name)
        {
            var claims = new[]
            {
                new Claim("cid", id.ToString()),
                new Claim("name", name),
            };

            var jwt = new JwtSecurityToken(
                issuer: _config.Issuer,
                audience: _config.Audience,
                claims: claims,
                notBefore: null,
                expires: DateTime.UtcNow.AddSeconds(_config.Expires),
                signingCredentials: new SigningCredentials(_config.Key, SecurityAlgorithms.HmacSha256));

            return new JwtSecurityTokenHandler().WriteToken(jwt);
        }
    }
}
