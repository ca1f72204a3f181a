namespace api_dll.controllers
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using common.exceptions;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Logging;
    using si.renvilio.next.api_dll.logic;
    using si.renvilio.next.api_dll.models.invite;
    using si.renvilio.next.common.conversion;
    using si.renvilio.next.common_proxy_standard.models;
    using si.renvilio.next.executor.models;

    /// <summary>
    /// Contains logic regarding invites.
    /// </summary>
    [Produces("application/json", "text/plain")]
    [Route("api/dll/[controller]")]
    public class InviteController : ControllerBase
    {
        private readonly ExecutorController _executorController;
        private readonly IConfiguration _configuration;
        private readonly ILogger<InviteController> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="InviteController"/> class.
        /// </summary>
        /// <param name="executorController">Executor controller object.</param>
        /// <param name="configuration">Configuration object.</param>
        /// <param name="logger">Logging handler object to output log messages.</param>
        public InviteController(ExecutorController executorController, IConfiguration configuration,
            ILogger<InviteController> logger)
        {
            _executorController = executorController;
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// Executes an invite through Executor for DLL.
        /// </summary>
        /// <param name="info">Executor info object.</param>
        /// <returns>Success or error response.</returns>
        /// <response code="200">Success.</response>
        /// <response code="400">Login failed.</response>
        /// <response code="500">Internal server error.</response>
        [HttpPost]
        public IActionResult Invite([FromHeader] string info)
        {
            // There is no body and no model validation. Type, Subtype and Key are all fixed to
            // "INVITE", and "parameters" is an empty string.
            string path = Request.Path.Value;

            // parse request
            var executorRequest = new ExecutorRequest
            {
                Info = HttpConverter.DecodeAndDeserialize<DllInfo>(info, Encoding.UTF8),
                Method = new Method
                {
                    Type = "INVITE",
                    Subtype = "INVITE",
                    Key = "INVITE"
                },
                Content = new Dictionary<string, object>
                {
                    ["parameters"] = ""
                }
            };

            // The response is created up front and returned empty on success.
            var inviteResponse = new InviteResponse();
            ExecutorResponse executorResponse;

            // Only RenvilioLoginException is caught. It maps to 400 without a log entry; every
            // other exception propagates.
            try
            {
                executorResponse = _executorController.Execute(executorRequest, path);
            }
            catch (RenvilioLoginException e)
            {
                return BadRequest(e.Message);
            }

            // check status
            if (!executorResponse.Success)
            {
                _logger.LogWarning($"[{path}]: {executorResponse.Message}");
                // Executor failure maps to 500 and is logged as a warning.
                return StatusCode(500, executorResponse.Message);
            }

            _logger.LogInformation($"[{path}]: Success (INVITE).");
            return Ok(inviteResponse);
        }
    }
}
