/*
 * Offers two check endpoints: GET answers with a fixed title, and POST asks the DLL service at
 * ApiDllAddress for a database connection string, using the posted credentials and the fixed token
 * text temporary_token.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using si.renvilio.next.common.exceptions;
using si.renvilio.next.common.networking;
using si.renvilio.next.common.serialization;
using si.renvilio.next.common_proxy_standard.models;
using si.renvilio.next.proxy_local.models;

namespace si.renvilio.next.proxy_local.controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class TestController : ControllerBase
    {
         private readonly IConfiguration _configuration;
         private readonly ILogger<TestController> _logger;

         public TestController(IConfiguration configuration, ILogger<TestController> logger)
         {
             _configuration = configuration;
             _logger = logger;
         }

         [HttpGet]
         public IActionResult Get()
         {
             return Ok(new
             {
                 Title = "ProxyLocal"
             });
         }

         /// <summary>
         /// [ApiController] makes the framework answer an invalid LoginViewModel with 400 before
         /// this body runs.
         /// </summary>
         [HttpPost]
         public async Task<IActionResult> Post([FromBody] LoginViewModel model)
         {
             string url = $"{_configuration["ApiDllAddress:Scheme"]}://{_configuration["ApiDllAddress:Host"]}:{_configuration["ApiDllAddress:Port"]}";
             string routePath = "api/dll/connection";
             var info = new DllInfo
             {
                 Token = "temporary_token",
                 Global = false,
                 UserName = model.UserName,
                 Password = model.Password
             };
             info.SqlServer = _configuration["SqlServer"];
             info.FilePath = _configuration["FilePath"];
             var requestHeaders = new Dictionary<string, string>
             {
                 {
                    "info",
                    Serializer.ToJson(info)
                 }
             };
             // The body names the requested operation as Method.Type = Connection, while the
             // DllInfo travels separately as the info value.
             string body = Serializer.ToJson(new {Method = new {Type = "Connection"}});
             try
             {
                 var json = await Http.Request(url, routePath, "Post", requestHeaders, body);
                 var r = Serializer.FromJsonAnonymous(json);
                 // Only the connectionString member of the reply is returned; a
                 // MessageCodeException becomes a response with its own Code as the status, while
                 // other exceptions are not caught here.
                 return Ok(r.connectionString);
             }
             catch (MessageCodeException e)
             {
                 return StatusCode(e.Code, e.Message);
             }
         }
    }
}
