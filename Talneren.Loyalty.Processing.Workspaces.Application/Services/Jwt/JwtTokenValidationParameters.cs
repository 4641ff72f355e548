/*
 * Maps a JwtConfiguration to token validation parameters that check the signing key, issuer,
 * audience and token lifetime.
 */
using System;

using Microsoft.IdentityModel.Tokens;

namespace Talneren.Loyalty.Processing.Workspaces.Application.Services.Jwt
{
    public static class JwtTokenValidationParameters
    {
        public static TokenValidationParameters FromConfig(JwtConfiguration config)
        {
            // A ClockSkew of 60 seconds accepts a token up to one minute past its expiry, so a
            // token expiring at 12:00:00 still passes at 12:00:59.
            return new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = config.Key,

                ValidateIssuer = true,
                ValidIssuer = config.Issuer,

                ValidateAudience = true,
                ValidAudience = config.Audience,

                ValidateLifetime = true,

                ClockSkew = TimeSpan.FromSeconds(60)
            };
        }
    }
}
