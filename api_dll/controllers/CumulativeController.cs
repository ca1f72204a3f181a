/*
 * Exposes a POST endpoint at api/dll/Cumulative that forwards a cumulative request to the executor
 * and maps its result back into a CumulativeResponse. It follows the same order as the other
 * executor-backed controllers: validate the model, decode the "info" header into DllInfo, pass the
 * converted parameters under the "parameters" key, execute, and check success. The "Parameters"
 * subtype converts the executor's string result back into elements. The "Data" subtype treats the
 * result as a file path and returns that file's contents base64-encoded.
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
using System.IO;
using si.renvilio.next.common.conversion;

namespace si.renvilio.next.api_dll.controllers {
    [Produces("application/json", "text/plain")]
    [Route("api/dll/[controller]")]
    public class CumulativeController : ControllerBase {
        private readonly ExecutorController _executorController;
        private readonly IConfiguration _configuration;
        private readonly ILogger<CumulativeController> _logger;

        public CumulativeController(
             ExecutorController executorController,
             IConfiguration configuration,
             ILogger<CumulativeController> logger
        ) {
            _executorController = executorController;
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// Returns 400 for a validation message, and 500 for executor failure or a missing key
        /// during conversion. In every other case it returns 200, including subtypes that fill
        /// nothing.
        /// </summary>
        [HttpPost]
        public IActionResult Cumulative([FromHeader] string info, [FromBody] CumulativeRequest request) {
            string endpoint = Request.Path.Value;

            if (!ModelState.IsValid) {
                string message = ModelStateExtensions.FindFirstModelStateError(this);
                // An invalid model state with an empty first-error message does not stop the
                // request.
                if (!String.IsNullOrEmpty(message)) {
                    message = message + $" ({request?.Method?.Type} | {request?.Method?.Subtype} | {request?.Method?.Key}).";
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
                    { "parameters", CumulativeConverter.ElementsToBiroLang(request.Parameters) }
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
            CumulativeResponse response = new CumulativeResponse();
            response.Method = request.Method;
            // Only KeyNotFoundException is mapped to 500 here. Exceptions from opening or reading
            // the file in the "Data" branch propagate out of the action.
            try {
                switch(request.Method.Subtype) {
                    case "Parameters":
                        response.Parameters = CumulativeConverter.ElementsFromBiroLang((string)oExecutorResponse.Result);
                        break;
                    case "Data":
                        // convert from file path to base64
                        string path = oExecutorResponse.Result.ToString();
                        // FileMode.Open requires the file at the executor-returned path to exist
                        // already. The whole file is read into one buffer sized by its length.
                        FileStream fs = new FileStream(path, FileMode.Open);
                        byte[] buff = new byte[fs.Length];
                        // fs.Length is a long and is cast to int for the read count.
                        fs.Read(buff, 0, (int)fs.Length);
                        string base64 = Convert.ToBase64String(buff);
                        fs.Close();

                        // The response carries the file content as a base64 string, not the path.
                        response.ExcelData = base64;
                        break;
                }
            }
            catch (KeyNotFoundException ex) {
                string message = $"{ex.Message} " +
                    $"({request.Method.Type} | {request.Method.Subtype} | {request.Method.Key}).";
                _logger.LogWarning($"[{endpoint}]: {message}");
                return StatusCode(500, message);
            }
            _logger.LogInformation($"[{endpoint}]: " +
                    $"Success ({request.Method.Type} | {request.Method.Subtype} | {request.Method.Key}).");
            return Ok(response);
        }
    }
}
