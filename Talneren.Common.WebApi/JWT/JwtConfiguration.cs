/*
 * Holds the JWT settings shared by token issuing and token validation, and builds them from
 * configuration keys. FromConfig requires a signing key of at least 16 characters and an integer
 * lifetime in seconds, and throws otherwise. Issuer and audience are taken as they are and may be
 * null. The key text is UTF-8 encoded into a symmetric security key.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

namespace Talneren.Common.WebApi.JWT
{
    public class JwtConfiguration
    {
        public const string ExpiresKeyName = "JWT_EXPIRES_SEC";
        public const string SigningKeyName = "JWT_SIGNING_KEY";
        public const string AudienceKeyName = "JWT_AUDIENCE";
        public const string IssuerKeyName = "JWT_ISSUER";
        /// <summary>
        /// The {0} placeholder is filled with the name of the missing configuration key.
        /// </summary>
        public const string ExceptionCaption = "Configuration parameter {0} is not filled";

        public SecurityKey Key { get; set; }
        public int Expires { get; set; }
        public string Issuer { get; set; }
        public string Audience { get; set; }

        public static JwtConfiguration FromConfig(IConfiguration configuration)
        {
            var signingKeyName = SigningKeyName;
            var expiresKeyName = ExpiresKeyName;

            var signingKeyValue = configuration[signingKeyName];
            var expiresValue = configuration[expiresKeyName];
            var audienceValue = configuration[AudienceKeyName];
            var issuerValue = configuration[IssuerKeyName];

            if (string.IsNullOrEmpty(signingKeyValue))
                throw new Exception(string.Format(ExceptionCaption, signingKeyName));

            // Length counts characters, not bytes. A 16-character ASCII key gives 16 bytes, 128
            // bits, and passes; 15 characters are rejected.
            if (signingKeyValue.Length < 16)
                throw new Exception(signingKeyName + " length must be greater then 16");

            if (string.IsNullOrEmpty(expiresValue))
                throw new Exception(string.Format(ExceptionCaption, expiresKeyName));

            // For example, "3600" gives a one-hour lifetime, while "1h" fails here.
            if (!int.TryParse(expiresValue, out var expires))
                throw new Exception(expiresKeyName + " must be a number");

            return new JwtConfiguration
            {
                Key = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(signingKeyValue)),
                Expires = expires,
                Audience = audienceValue,
                Issuer = issuerValue
            };
        }
    }
}
