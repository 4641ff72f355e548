/*
 * Builds a JwtConfiguration from four configuration keys. It fails fast with an exception when the
 * signing key or the expiry value is missing or invalid.
 */
using System;
using System.Text;

using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

namespace Talneren.Loyalty.Processing.Workspaces.Application.Services.Jwt
{
    public static class GetJwtConfigurationService
    {
        private const string ExpiresKeyName = "JWT_EXPIRES_SEC";
        private const string SigningKeyName = "JWT_SIGNING_KEY";
        private const string AudienceKeyName = "JWT_AUDIENCE";
        private const string IssuerKeyName = "JWT_ISSUER";

        /// <summary>
        /// A string.Format pattern that is filled in with the name of the key that is missing.
        /// </summary>
        private const string ExceptionCaption = "Configuration parameter {0} is not filled";

        public static JwtConfiguration GetFromConfiguration(IConfiguration configuration)
        {
            // Audience and issuer are read but never checked here, so they can be null in the
            // returned configuration.
            var signingKey = configuration[SigningKeyName];
            var expiresString = configuration[ExpiresKeyName];
            var audience = configuration[AudienceKeyName];
            var issuer = configuration[IssuerKeyName];

            if (string.IsNullOrEmpty(signingKey))
            {
                throw new Exception(
                    string.Format(
                        ExceptionCaption,
                        SigningKeyName));
            }

            // Keys of 16 or more characters pass this check. Length counts UTF-16 characters, so a
            // key with non-ASCII characters becomes more than 16 bytes once it is UTF-8 encoded
            // below.
            if (signingKey.Length < 16)
            {
                throw new Exception(
                    $"{SigningKeyName} length must be greater then 16");
            }

            if (string.IsNullOrEmpty(expiresString))
            {
                throw new Exception(
                    string.Format(
                        ExceptionCaption,
                        ExpiresKeyName));
            }

            // Parsing uses the current culture, so "3600" gives 3600. Input such as "1.5", or a
            // value outside the Int32 range, makes TryParse return false and leads to the
            // exception below.
            if (!int.TryParse(expiresString, out var expires))
            {
                throw new Exception(
                    $"{ExpiresKeyName} must be a number");
            }

            // The symmetric signing key is built from the UTF-8 bytes of the configured string.
            return new JwtConfiguration
            {
                Key = new SymmetricSecurityKey(
                    Encoding.UTF8.GetBytes(signingKey)),
                Expires = expires, 
                Audience = audience,
                Issuer = issuer
            };
        }
    }
}
