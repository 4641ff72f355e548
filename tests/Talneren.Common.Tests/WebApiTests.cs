/*
 * Exercises the shared web API pieces in three settings. First, a bare service collection checks
 * that CQRS registration scanned from this test assembly lets the query and command dispatchers
 * reach the handler pairs declared here. Second, a minimal test-server app hosts NamedController
 * to see the model-state filter turn a missing required field into a 400 that carries an ApiResult
 * body. Third, the example application is started through WebApplicationFactory with its settings
 * overridden and driven end to end: token issue and check, signed receipt posting and the health
 * probe. The private helpers at the bottom build the JSON bodies, the authorized requests and the
 * lowercase hex digest that the receipt signature is compared against.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common.CQRS;
using Talneren.Common.WebApi;
using Talneren.Common.WebApi.CQRS;
using Xunit;

namespace Talneren.Common.Tests
{
    /// <summary>
    /// Found by the assembly scan in the first test; its handler prefixes the name, so Name "Ann"
    /// is answered with "hello Ann".
    /// </summary>
    public class GreetQuery : IQuery<string>
    {
        public string Name { get; set; }
    }

    public class GreetQueryHandler : IQueryHandler<GreetQuery, string>
    {
        public string Ask(GreetQuery query) => "hello " + query.Name;
    }

    /// <summary>
    /// Found by the same scan; its handler returns A + B, so { A = 2, B = 3 } dispatches to 5.
    /// </summary>
    public class AddCommand : ICommand<int>
    {
        public int A { get; set; }
        public int B { get; set; }
    }

    public class AddCommandHandler : ICommandHandler<AddCommand, int>
    {
        public int Handle(AddCommand command) => command.A + command.B;
    }

    public class NamedModel
    {
        /// <summary>
        /// Required is what makes the empty object {} fail model validation while {"name":"x"}
        /// passes.
        /// </summary>
        [Required]
        public string Name { get; set; }
    }

    /// <summary>
    /// The filter sits on the class, so it covers every action. The action itself always returns
    /// ApiResult.Ok(), so any other status comes from the filter.
    /// </summary>
    [ValidateModelState]
    [Route("named")]
    public class NamedController : Controller
    {
        [HttpPost]
        public ApiResult Post([FromBody] NamedModel model) => ApiResult.Ok();
    }

    public class WebApiTests
    {
        [Fact]
        public void Dispatchers_reach_the_handlers_AddCQRS_registered()
        {
            var services = new ServiceCollection();
            // Scanning this test assembly is what registers GreetQueryHandler and
            // AddCommandHandler. The dispatchers are then taken from a scope, and both the scope
            // and the provider are disposed when the test ends.
            services.AddCQRS(typeof(WebApiTests).Assembly);
            using var provider = services.BuildServiceProvider();
            using var scope = provider.CreateScope();

            Assert.Equal("hello Ann", scope.ServiceProvider.GetRequiredService<IQueryDispatcher>().Ask(new GreetQuery { Name = "Ann" }));
            Assert.Equal(5, scope.ServiceProvider.GetRequiredService<ICommandDispatcher>().Execute(new AddCommand { A = 2, B = 3 }));
        }

        [Fact]
        public async Task ValidateModelState_answers_400_with_an_ApiResult()
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseTestServer();
            // AddApplicationPart adds this test assembly to controller discovery, so
            // NamedController gets mapped by MapControllers.
            builder.Services.AddControllers().AddApplicationPart(typeof(NamedController).Assembly);
            await using var app = builder.Build();
            app.MapControllers();
            // The app is started before the client is taken from its test server.
            await app.StartAsync();
            var client = app.GetTestClient();

            // Both requests are sent before any assertion: first {}, then a body that has a name.
            var invalid = await client.PostAsync("/named", Json("{}"));
            var valid = await client.PostAsync("/named", Json("{\"name\":\"x\"}"));

            Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
            using var body = JsonDocument.Parse(await invalid.Content.ReadAsStringAsync());
            Assert.False(body.RootElement.GetProperty("success").GetBoolean());
            Assert.Equal("invalid_model", body.RootElement.GetProperty("error").GetString());
            Assert.Equal(HttpStatusCode.OK, valid.StatusCode);
            // The valid answer is compared as exact text, so the property names, their casing and
            // their order in the serialized ApiResult are all part of what is checked.
            Assert.Equal("{\"success\":true,\"error\":null}", await valid.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Example_issues_and_checks_tokens_checks_frontol_signature_and_answers_liveness()
        {
            // The overridden settings give the example app a known signing key, a 60-second token
            // lifetime, an audience and issuer, and a known receipt token that Md5 below must
            // combine with the body.
            using var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b
                .UseSetting("JWT_SIGNING_KEY", "example-signing-key-0123456789abcdef")
                .UseSetting("JWT_EXPIRES_SEC", "60")
                .UseSetting("JWT_AUDIENCE", "example")
                .UseSetting("JWT_ISSUER", "example")
                .UseSetting("FRONTOL_AUTH_TOKEN", "frontol-secret"));
            var client = factory.CreateClient();

            // The token endpoint answers with a JSON string, so the quotes are trimmed before the
            // value goes into the Bearer header. Appending "x" corrupts the token's signature
            // part, which must give 401.
            var token = await (await client.PostAsync("/token?name=cashier", null)).Content.ReadAsStringAsync();
            Assert.Equal(HttpStatusCode.OK, (await Get(client, "/me", token.Trim('"'))).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Get(client, "/me", token.Trim('"') + "x")).StatusCode);

            const string receipt = "{\"sum\":10}";
            // A value that is not the digest is refused with 403. The accepted value is the MD5 of
            // the configured receipt token followed by the exact body text, so the body that is
            // sent and the body that is hashed must be the same string.
            Assert.Equal(HttpStatusCode.Forbidden, (await Frontol(client, receipt, "0000")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await Frontol(client, receipt, Md5("frontol-secret" + receipt))).StatusCode);

            Assert.Equal("UP", await client.GetStringAsync("/health"));
        }

        private static StringContent Json(string body) => new StringContent(body, Encoding.UTF8, "application/json");

        /// <summary>
        /// Sends a GET with the token under the Bearer scheme. The request is not disposed here,
        /// since it is handed to SendAsync.
        /// </summary>
        private static Task<HttpResponseMessage> Get(HttpClient client, string path, string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return client.SendAsync(request);
        }

        /// <summary>
        /// Posts the body as UTF-8 JSON and puts the signature under the custom scheme name that
        /// the example app checks on the receipt route.
        /// </summary>
        private static Task<HttpResponseMessage> Frontol(HttpClient client, string body, string signature)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/frontol/receipt") { Content = Json(body) };
            request.Headers.Authorization = new AuthenticationHeaderValue("Frontol", signature);
            return client.SendAsync(request);
        }

        /// <summary>
        /// Lowercase hex of the MD5 over the UTF-8 bytes: the 16 digest bytes become 32 characters.
        /// </summary>
        private static string Md5(string input) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
    }
}
