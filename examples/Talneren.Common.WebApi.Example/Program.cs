// A short example of Talneren.Common.WebApi's JWT, Frontol signature check and liveness middleware, which no service host calls.
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common.WebApi.JWT;
using Talneren.Common.WebApi.Middleware;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddJwt(JwtConfiguration.FromConfig(builder.Configuration));
builder.Services.AddAuthorization();

var app = builder.Build();
app.UseHealthCheck("/health");
// Only requests under /frontol pass the Frontol check with the FRONTOL_AUTH_TOKEN value. Other
// paths skip the check.
app.UseWhen(context => context.Request.Path.StartsWithSegments("/frontol"),
    frontol => frontol.UseFrontolAuthentication(builder.Configuration["FRONTOL_AUTH_TOKEN"]));
app.UseAuthentication();
app.UseAuthorization();

// Issues a token for a new random id and for the name bound from the query string.
app.MapPost("/token", (JwtGenerateTokenService tokens, string name) => tokens.GenerateToken(Guid.NewGuid(), name));
// Returns the caller's cid claim, or null when it is absent. [Authorize] rejects unauthenticated
// requests before the handler runs.
app.MapGet("/me", [Authorize] (HttpContext context) => context.User.FindFirst("cid")?.Value);
app.MapPost("/frontol/receipt", () => "accepted");

app.Run();

public partial class Program
{
}
