/*
 * Builds signed JWT bearer tokens. CreateBearerAccessTokenObject creates a token from the issuer,
 * audience and claims that is valid from now for the given minutes, and returns the serialized
 * string with its lifetime in seconds. CreateBearerAccessToken returns only that string.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace si.renvilio.next.common_proxy_core.authorization
{
    public class MyToken
    {
        public string Access_token { get; set; }

        /// <summary>
        /// Seconds until the token expires.
        /// </summary>
        public int ExpiresIn { get; set; }

        public string Token_type { get; set; } = "Bearer";
    }

    /// <summary>
    /// Creates JWT bearer tokens signed with the settings' SecurityKey (HMAC SHA-256).
    /// </summary>
    public static class Authorizer
    {
        /// <param name="lifetime">Minutes that the token is valid.</param>
        public static MyToken CreateBearerAccessTokenObject(int lifetime, string key, string issuer, string audience, Claim[] claims)
        {
            // Both time bounds use UtcNow. The UTF-8 bytes of the key string become the HMAC key,
            // so whoever validates the token must use the same string.
            var token = new JwtSecurityToken(issuer, audience, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(lifetime),
                new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256));
            // ExpiresIn turns minutes into seconds, so a lifetime of 30 gives 1800. Token_type
            // keeps its default "Bearer".
            return new MyToken
            {
                Access_token = new JwtSecurityTokenHandler().WriteToken(token),
                ExpiresIn = lifetime * 60
            };
        }

        public static string CreateBearerAccessToken(int lifetime, string key, string issuer, string audience, Claim[] claims)
        {
            return CreateBearerAccessTokenObject(lifetime, key, issuer, audience, claims).Access_token;
        }
    }
}
