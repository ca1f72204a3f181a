/*
 * Sends one HTTP request through a shared HttpClient and returns the body as text. Any status
 * outside the success range becomes a MessageCodeException that carries the status code and the
 * body.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using si.renvilio.next.common.exceptions;

namespace si.renvilio.next.common.networking
{
    public static class Http
    {
        private static readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Sends a request with the given headers (values URL-encoded) and returns the answer's body.
        /// </summary>
        /// <exception cref="MessageCodeException">The answer's status is not a success.</exception>
        public static async Task<string> Request(string url, string route, string method, Dictionary<string, string> headers,
            string body = "", string contentType = "application/json")
        {
            var request = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), $"{url.TrimEnd('/')}/{route}");
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // Each value is percent-escaped, as 'info' needs, so the receiver must
                    // URL-decode it. Headers.Add throws for content header names such as
                    // Content-Type.
                    request.Headers.Add(header.Key, Uri.EscapeDataString(header.Value));
                }
            }

            // Every method except GET gets a body, which is empty when body is null, so a POST
            // without a body still sends the content type.
            if (request.Method != HttpMethod.Get)
            {
                request.Content = new StringContent(body ?? string.Empty, Encoding.UTF8, contentType);
            }

            using (HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false))
            {
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new MessageCodeException((int)response.StatusCode, content);
                }

                return content;
            }
        }
    }
}
