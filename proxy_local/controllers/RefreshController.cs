/*
 * Reissues an access token for a caller whose current bearer token passes the JWT checks set up in
 * Startup. Its userName and deviceIdentifier claims are copied into a token with a fresh
 * AccessTokenLifetime.
 */
using System.Security.Claims;
using common.exceptions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using si.renvilio.next.common.exceptions;
using si.renvilio.next.common.logging;
using si.renvilio.next.common_proxy_core.authorization;

namespace si.renvilio.next.proxy_local.controllers
{
    [Produces("application/json")]
    [Route("api/[controller]")]
    [Authorize]
    public class RefreshController : ControllerBase
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<RefreshController> _logger;

        public RefreshController(IConfiguration configuration, ILogger<RefreshController> logger)
        {
            _configuration = configuration;
            _logger = logger;
        }

        [HttpGet]
        public IActionResult Refresh()
        {
            string route = Request.Path.Value;

            // data is the same as claims in the request token
            string userName = User.FindFirst("userName")?.Value;
            // Tokens from LoginController always carry both claims; if one were missing, FindFirst
            // would give null and building the Claim below would throw.
            string deviceIdentifier = User.FindFirst("deviceIdentifier")?.Value;

            var encodedAccessJwt = Authorizer.CreateBearerAccessToken(
                _configuration.GetValue<int>("AccessTokenLifetime"),
                _configuration["SecurityKey"],
                _configuration["Issuer"],
                _configuration["Audience"],
                new Claim[]
                {
                    new Claim("userName", userName),
                    new Claim("deviceIdentifier", deviceIdentifier)
                });
            // log successful refresh
            _logger.LogInformation($"[{route}]: User \"{userName}\" successfully refreshed the token.");
            // Unlike Login, the body is the encoded token alone, with no expiry or type fields.
            return Ok(encodedAccessJwt);
        }
    }
}
