/*
 * Exposes a POST endpoint at api/dll/End that passes a request with no content to the executor and
 * returns only the echoed method on success. The "info" header is decoded into DllInfo as in the
 * other executor-backed controllers. Executor failure becomes a 500 carrying the executor's
 * message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using si.renvilio.next.common_mvc.errors;
using si.renvilio.next.executor.models;
using System.Text;
using si.renvilio.next.api_dll.logic;
using si.renvilio.next.api_dll.models;
using si.renvilio.next.common.conversion;

namespace si.renvilio.next.api_dll.controllers {
    [Produces("application/json", "text/plain")]
    [Route("api/dll/[controller]")]
    public class EndController : ControllerBase {
        private readonly ExecutorController _executorController;
        private readonly IConfiguration _configuration;
        private readonly ILogger<EndController> _logger;

        public EndController(
             ExecutorController executorController,
             IConfiguration configuration,
             ILogger<EndController> logger
        ) {
            _executorController = executorController;
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// No result is converted back here; the executor's Result is ignored and only Success is
        /// checked.
        /// </summary>
        [HttpPost]
        public IActionResult End([FromHeader] string info, [FromBody] EndRequest request) {
            string endpoint = Request.Path.Value;

            // Unlike the other controllers, any invalid model state returns 400 here, even when
            // the message is empty. No method identifiers are appended to it.
            if (!ModelState.IsValid) {
                string message = ModelStateExtensions.FindFirstModelStateError(this);
                _logger.LogWarning($"[{endpoint}]: {message}");
                return BadRequest(message);
            }

            // CONVERT IN TO OUT
            ExecutorRequest iExecutorRequest = new ExecutorRequest {
                Info = HttpConverter.DecodeAndDeserialize<common_proxy_standard.models.DllInfo>(info, Encoding.UTF8),
                Method = request.Method,
                Language = request.Language
            };

            // EXECUTE OUT
            ExecutorResponse oExecutorResponse = _executorController.Execute(iExecutorRequest, endpoint);

            // CHECK EXECUTION
            if (!oExecutorResponse.Success) {
                string message = oExecutorResponse.Message;
                _logger.LogWarning($"[{endpoint}]: {message}");
                return StatusCode(500, message);
            }

            // CONVERT OUT TO IN
            EndResponse response = new EndResponse();
            // The success log carries only Type and Key, because this request has no subtype in
            // the log format.
            response.Method = request.Method;
            _logger.LogInformation($"[{endpoint}]: " +
                    $"Success ({request.Method.Type} | {request.Method.Key}).");
            return Ok(response);
        }
    }
}
