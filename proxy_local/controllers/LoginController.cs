/*
 * Issues a bearer token on login, but only after the downstream DLL service accepts the user.
 * Login validates the body and creates the token. StartApiDllClient then posts the token, the
 * credentials and the DLL settings from configuration to api/dll/invite. Failures there become 400
 * responses, and no token is returned.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using common.exceptions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using si.renvilio.next.common.exceptions;
using si.renvilio.next.common.logging;
using si.renvilio.next.common.networking;
using si.renvilio.next.common.serialization;
using si.renvilio.next.common_mvc.errors;
using si.renvilio.next.common_proxy_core.authorization;
using si.renvilio.next.common_proxy_standard.models;
using si.renvilio.next.proxy_local.models;

namespace si.renvilio.next.proxy_local.controllers
{
    [Produces("application/json")]
    [Route("api/[controller]")]
    public class LoginController : ControllerBase
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<LoginController> _logger;

        public LoginController(IConfiguration configuration, ILogger<LoginController> logger)
        {
            _configuration = configuration;
            _logger = logger;
        }

        [HttpPost]
        public async Task<IActionResult> Login([FromBody] LoginViewModel model)
        {
            string route = Request.Path.Value;
            // If our model state is invalid (ModelState.IsValid = False), we have incorrect data!
            if (!ModelState.IsValid)
            {
                string modelStateErrorMessage = ModelStateExtensions.FindFirstModelStateError(this);
                _logger.LogWarning($"[{route}]: {modelStateErrorMessage}");
                return BadRequest(modelStateErrorMessage);
            }
            // The token is created before the downstream call because its access token is sent in
            // DllInfo. A null DeviceIdentifier becomes an empty claim, so both claims always
            // exist, which RefreshController relies on when copying them.
            MyToken token = Authorizer.CreateBearerAccessTokenObject(
                _configuration.GetValue<int>("AccessTokenLifetime"),
                _configuration["SecurityKey"],
                _configuration["Issuer"],
                _configuration["Audience"],
                new Claim[]
                {
                    new Claim("userName", model.UserName),
                    new Claim("deviceIdentifier", model.DeviceIdentifier ?? string.Empty)
                });

            try
            {
                await StartApiDllClient(token, model);
            }
            catch (RenvilioLoginException e)
            {
                // A login error is reduced to its concrete message for both the log and the 400
                // body; any other failure, including an unparsable downstream reply, returns 400
                // with the raw exception message.
                string msgConcrete = RenvilioException.GET_CONCRETE_ERROR(e.Message);
                _logger.LogWarning($"[{Request.Path.Value}]: {msgConcrete}");

                return StatusCode(400, msgConcrete);
            }
            catch (Exception e)
            {
                return StatusCode(400, e.Message);
            }

            // log successful login
            _logger.LogInformation($"[{route}]: User \"{model.UserName}\" successfully authenticated.");
            // return data
            return Ok(new
            {
                access_token = token.Access_token,
                expiresIn = token.ExpiresIn,
                token_type = token.Token_type
            });
        }

        /// <summary>
        /// Always returns null; what matters is that it throws when the DLL service rejects the
        /// invitation.
        /// </summary>
        private async Task<object> StartApiDllClient(MyToken token, LoginViewModel model)
        {
            var info = new DllInfo
            {
                Token = token.Access_token,
                Global = false,

                UserName = model.UserName,
                Password = model.Password,
                DeviceIdentifier = model.DeviceIdentifier
            };
            // These settings come from configuration, not from the request; Fiscalization becomes
            // 0 when unset.
            info.SqlServer = _configuration["SqlServer"];
            info.SqlPassword = _configuration["SqlPassword"];
            info.PoslovnoLeto = _configuration["PoslovnoLeto"];
            info.Mode = _configuration["Mode"];
            info.Fiscalization = _configuration.GetValue<int>("Fiscalization");
            info.FilePath = _configuration["FilePath"];

            var valuesDict = new Dictionary<string, string>
            {
                {
                    "info", Serializer.ToJson(info)
                }
            };
            
            string url = $"{_configuration["ApiDllAddress:Scheme"]}://{_configuration["ApiDllAddress:Host"]}:{_configuration["ApiDllAddress:Port"]}";
            string routePath = "api/dll/invite";
            try
            {
                var json = await Http.Request(url, routePath, "Post", valuesDict);
                // Parsing the reply makes a malformed reply throw, which Login turns into a 400;
                // the parsed value is not kept.
                Serializer.FromJsonAnonymous(json);
            }
            catch (MessageCodeException e)
            {
                // Only messages recognized as login errors are wrapped in RenvilioLoginException;
                // other MessageCodeExceptions are rethrown unchanged, keeping their stack trace.
                if (RenvilioException.IS_LOGIN_ERROR(e.Message))
                {
                    throw new RenvilioLoginException(e.Message);
                }

                throw;
            }

            return null;
        }
    }
}
