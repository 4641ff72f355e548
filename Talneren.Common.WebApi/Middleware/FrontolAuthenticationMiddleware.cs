/*
 * Authenticates a request by a signature over its body. When a token is configured, the
 * Authorization header parameter must equal the lowercase hex MD5 of the configured token followed
 * by the UTF-8 request body. A missing or unparsable header, or a mismatch, ends the request with
 * status 403. Otherwise the body is rewound and the request passes on. An empty configured token
 * turns the check off.
 */
using System.IO;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace Talneren.Common.WebApi.Middleware
{
    public class FrontolAuthenticationMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly string _authToken;

        public FrontolAuthenticationMiddleware(RequestDelegate next, string frontolAuthToken)
        {
            _next = next;
            _authToken = frontolAuthToken;
        }

        public async System.Threading.Tasks.Task Invoke(HttpContext context)
        {
            if (string.IsNullOrEmpty(_authToken))
            {
                await _next(context);
                return;
            }

            if (!context.Request.Headers.ContainsKey(HeaderNames.Authorization))
            {
                Fail(context);
                return;
            }

            // Only the parameter after the scheme is compared, so for "Bearer abc" the value
            // checked is "abc" and the scheme name is not checked.
            if (!AuthenticationHeaderValue.TryParse(context.Request.Headers[HeaderNames.Authorization],
                out var authValue))
            {
                Fail(context);
                return;
            }

            var requestToken = authValue.Parameter;

            // Buffering lets the body be read here and then rewound, so later middleware can read
            // it again from the start.
            context.Request.EnableBuffering();
            using (var bodyStream = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                var content = await bodyStream.ReadToEndAsync();

                var token = GetMd5Hash(_authToken + content);

                if (token != requestToken)
                {
                    Fail(context);
                    return;

                }

                context.Request.Body.Seek(0, SeekOrigin.Begin);
                await _next(context);
            }
        }

        private static string GetMd5Hash(string input)
        {
            using var md5 = MD5.Create();

            var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
            var sb = new StringBuilder(32);

            foreach (var c in bytes)
            {
                // Each byte becomes two lowercase hex digits, so the hash string is always 32
                // characters long.
                sb.Append(c.ToString("x2"));
            }

            return sb.ToString();
        }

        private void Fail(HttpContext context)
        {
            // Only the status is set. Callers return without invoking the next middleware, which
            // ends the pipeline with an empty 403 response.
            context.Response.StatusCode = 403;
        }
    }
}
