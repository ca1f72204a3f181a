/*
 * Exposes a POST endpoint at api/dll/IdScanning that sends a single scanned-document element to
 * the executor under the "value" content key. Validation messages for two required fields are
 * swapped for fixed localized texts before the 400 response. The executor's result is not read
 * back; a successful run returns only the echoed method. Executor failure becomes a 500 with the
 * executor's message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using si.renvilio.next.common_mvc.errors;
using si.renvilio.next.executor.models;
using System.Text;
using si.renvilio.next.api_dll.logic;
using si.renvilio.next.api_dll.models;
using si.renvilio.next.api_dll.conversion;
using si.renvilio.next.common.conversion;

namespace si.renvilio.next.api_dll.controllers {
    [Produces("application/json", "text/plain")]
    [Route("api/dll/[controller]")]
    public class IdScanningController : ControllerBase {
        private readonly ExecutorController _executorController;
        private readonly IConfiguration _configuration;
        private readonly ILogger<IdScanningController> _logger;

        public IdScanningController(
             ExecutorController executorController,
             IConfiguration configuration,
             ILogger<IdScanningController> logger
        ) {
            _executorController = executorController;
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// The element is converted with IdScanningConverter.ElementToBiroLang. Unlike the
        /// list-based controllers, it travels as one value, not as "parameters".
        /// </summary>
        [HttpPost]
        public IActionResult IdScanning([FromHeader] string info, [FromBody] IdScanningRequest request) {
            string endpoint = Request.Path.Value;

            if (!ModelState.IsValid) {
                string message = ModelStateExtensions.FindFirstModelStateError(this);
                // patches
                switch (message) {
                    // Only these two exact required-field messages are replaced; any other message
                    // passes through unchanged.
                    case "The Sex field is required.":
                        message = "Neustrezna oznaka spola";
                        break;
                    case "The DocumentType field is required.":
                        message = "Neustrezen tip dokumenta";
                        break;
                }
                // The replacement happens before this check, so a swapped message still yields
                // 400. Only Type is appended, not Subtype or Key.
                if (!String.IsNullOrEmpty(message)) {
                    message = message + $" ({request?.Method?.Type}).";
                    _logger.LogWarning($"[{endpoint}]: {message}");
                    return BadRequest(message);
                }
            }

            // CONVERT IN TO OUT
            ExecutorRequest iExecutorRequest = new ExecutorRequest {
                Info = HttpConverter.DecodeAndDeserialize<common_proxy_standard.models.DllInfo>(info, Encoding.UTF8),
                Method = request.Method,
                Language = request.Language,
                Content = new Dictionary<string, object> {
                    { "value", IdScanningConverter.ElementToBiroLang(request.Element) }
                }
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
            IdScanningResponse response = new IdScanningResponse();
            // The response holds nothing but the request's method, so clients learn success only
            // from the status code.
            response.Method = request.Method;
            _logger.LogInformation($"[{endpoint}]: " +
                    $"Success ({request.Method.Type}).");
            return Ok(response);
        }
    }
}
