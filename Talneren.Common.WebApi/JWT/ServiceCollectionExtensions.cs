/*
 * Makes JWT bearer the default authentication scheme, with tokens validated by parameters built
 * from the given configuration. It also registers a singleton token issuer that shares that
 * configuration, so the tokens it issues pass this validation.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;

namespace Talneren.Common.WebApi.JWT
{
    public static class ServiceCollectionExtensions
    {
        public static void AddJwt(this IServiceCollection services, JwtConfiguration config)
        {
            services
                .AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
                .AddJwtBearer(jwtBearerOptions =>
                {
                    jwtBearerOptions.TokenValidationParameters = JwtTokenValidationParameters.FromConfig(config);
                });

            services.AddSingleton(x=> new JwtGenerateTokenService( config));
        }
    }

}
