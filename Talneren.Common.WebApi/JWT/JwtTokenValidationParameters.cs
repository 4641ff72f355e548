/*
 * Builds validation rules that mirror the issuing side: signature, issuer, audience and lifetime
 * are all checked against the same JwtConfiguration.
 */
using System;
using Microsoft.IdentityModel.Tokens;

namespace Talneren.Common.WebApi.JWT
{
    public static class JwtTokenValidationParameters
    {
        public static TokenValidationParameters FromConfig(JwtConfiguration config) => new TokenValidationParameters()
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
