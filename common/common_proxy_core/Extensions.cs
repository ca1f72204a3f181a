/*
 * Provides ASP.NET Core pipeline steps for a reverse proxy. The first step stops unauthenticated
 * requests with 401. The second packs the caller's claims, bearer token and configuration values
 * into a URL-encoded JSON 'info' request header. RunProxy is the final handler: it forwards the
 * request to the target in ProxyOptions and streams the answer back. When the steps are registered
 * in that order, the gate runs before the header is built, and the added 'info' header is
 * forwarded along with the others.
 */
using System;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using si.renvilio.next.common.serialization;
using si.renvilio.next.common_proxy_standard.models;

namespace si.renvilio.next.common_proxy_core.extensions
{
    /// <summary>
    /// Where RunProxy forwards the requests to.
    /// </summary>
    public class ProxyOptions
    {
        public string Scheme { get; set; }

        public string Host { get; set; }

        public string Port { get; set; }
    }

    public static class Extensions
    {
        /// <summary>
        /// A single client is shared by every proxied request for the life of the process.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Answers 401 to a request whose user is not authenticated.
        /// </summary>
        public static IApplicationBuilder UseAuthorizationMiddleware(this IApplicationBuilder app)
        {
            return app.Use(async (context, next) =>
            {
                // A null user or identity counts as unauthenticated. The pipeline stops here
                // without calling next, so the client gets a 401 with an empty body.
                if (context.User?.Identity?.IsAuthenticated != true)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }

                await next();
            });
        }

        /// <summary>
        /// Sets the 'info' header (URL-encoded DllInfo) from the token's claims, the bearer token and the settings,
        /// as the login's invite built it.
        /// </summary>
        public static IApplicationBuilder UseDllInfoMiddleware(this IApplicationBuilder app)
        {
            return app.Use(async (context, next) =>
            {
                var configuration = context.RequestServices.GetRequiredService<IConfiguration>();
                // Token is the Authorization header with its "Bearer " prefix removed, and a
                // missing claim gives null. Convert.ToInt32 turns a missing Fiscalization setting
                // into 0 but throws on text that is not a number.
                var info = new DllInfo
                {
                    Token = context.Request.Headers["Authorization"].ToString().Replace("Bearer ", string.Empty),
                    Global = false,
                    UserName = context.User.FindFirst("userName")?.Value,
                    DeviceIdentifier = context.User.FindFirst("deviceIdentifier")?.Value,
                    PoslovnoLeto = configuration["PoslovnoLeto"],
                    Mode = configuration["Mode"],
                    Fiscalization = Convert.ToInt32(configuration["Fiscalization"]),
                    FilePath = configuration["FilePath"],
                    SqlServer = configuration["SqlServer"],
                    SqlPassword = configuration["SqlPassword"]
                };
                // Escaping keeps the JSON's quotes and non-ASCII characters valid in a header
                // value. HttpConverter.DecodeAndDeserialize reverses it.
                context.Request.Headers["info"] = Uri.EscapeDataString(Serializer.ToJson(info));
                await next();
            });
        }

        /// <summary>
        /// Forwards every request (method, path, query, headers and body) and copies the answer back.
        /// </summary>
        public static void RunProxy(this IApplicationBuilder app, ProxyOptions options)
        {
            app.Run(async context =>
            {
                HttpRequest request = context.Request;
                var forward = new HttpRequestMessage(new HttpMethod(request.Method),
                    $"{options.Scheme}://{options.Host}:{options.Port}{request.PathBase}{request.Path}{request.QueryString}");
                if (!HttpMethods.IsGet(request.Method) && !HttpMethods.IsHead(request.Method))
                {
                    forward.Content = new StreamContent(request.Body);
                }

                // Host is skipped so that the client sets it for the target. Headers that the
                // request refuses, such as Content-Type, go to the content headers instead. For
                // GET or HEAD, Content is null, so those headers are dropped.
                foreach (var header in request.Headers.Where(h => !string.Equals(h.Key, "Host", StringComparison.OrdinalIgnoreCase)))
                {
                    if (!forward.Headers.TryAddWithoutValidation(header.Key, header.Value.ToArray()))
                    {
                        forward.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value.ToArray());
                    }
                }

                // ResponseHeadersRead lets the body stream through without being buffered, and
                // RequestAborted cancels the upstream call if the client disconnects.
                using (HttpResponseMessage answer = await _client.SendAsync(forward, HttpCompletionOption.ResponseHeadersRead, context.RequestAborted))
                {
                    context.Response.StatusCode = (int)answer.StatusCode;
                    foreach (var header in answer.Headers.Concat(answer.Content.Headers))
                    {
                        context.Response.Headers[header.Key] = header.Value.ToArray();
                    }

                    // The upstream transfer-encoding is removed because this server sets the
                    // framing of the copied body itself.
                    context.Response.Headers.Remove("transfer-encoding");
                    await answer.Content.CopyToAsync(context.Response.Body);
                }
            });
        }
    }
}
