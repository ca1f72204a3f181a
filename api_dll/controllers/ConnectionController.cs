namespace api_dll.controllers
{
    using System;
    using System.Text;
    using System.Text.RegularExpressions;
    using common.exceptions;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Logging;
    using si.renvilio.next.api_dll.logic;
    using si.renvilio.next.api_dll.models;
    using si.renvilio.next.common.conversion;
    using si.renvilio.next.common_mvc.errors;
    using si.renvilio.next.common_proxy_standard.models;
    using si.renvilio.next.executor.models;

    /// <summary>
    /// Contains logic regarding connection with Executor.
    /// </summary>
    [Produces("application/json", "text/plain")]
    [Route("api/dll/[controller]")]
    public class ConnectionController : ControllerBase
    {
        private readonly ExecutorController _executorController;
        private readonly IConfiguration _configuration;
        private readonly ILogger<ConnectionController> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionController"/> class.
        /// </summary>
        /// <param name="executorController">Executor controller object.</param>
        /// <param name="configuration">Configuration object.</param>
        /// <param name="logger">Logging handler object to output log messages.</param>
        public ConnectionController(ExecutorController executorController, IConfiguration configuration,
            ILogger<ConnectionController> logger)
        {
            _executorController = executorController;
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// Creates new connection with Executor for DLL.
        /// </summary>
        /// <param name="info">Executor info object.</param>
        /// <param name="request">Request object.</param>
        /// <returns>Success or error response.</returns>
        /// <response code="200">Success.</response>
        /// <response code="400">Bad argument configuration in request.</response>
        /// <response code="500">Internal server error.</response>
        [HttpPost]
        public IActionResult Connection([FromHeader] string info,
            [FromBody] ConnectionRequest request)
        {
            string path = Request.Path.Value;

            // Unlike the other controllers, an invalid model returns 400 here even when the
            // message is empty.
            if (!ModelState.IsValid)
            {
                string message = ModelStateExtensions.FindFirstModelStateError(this);
                _logger.LogWarning($"[{path}]: {message}");
                return BadRequest(message);
            }

            // parse request
            var executorRequest = new ExecutorRequest
            {
                Info = HttpConverter.DecodeAndDeserialize<DllInfo>(info, Encoding.UTF8),
                Method = request.Method,
                Language = request.Language,
            };

            // No Content is sent; Method and Language alone select the connection string.
            ExecutorResponse executorResponse = _executorController.Execute(executorRequest, path);

            // check status
            if (!executorResponse.Success)
            {
                string message = executorResponse.Message;
                _logger.LogWarning($"[{path}]: {message}");
                // Executor failure maps to 400 here rather than 500.
                return BadRequest(message);
            }

            // Result must be a string. The regex below removes every "Provider=...;" segment, so
            // "Provider=X;Data Source=y;" becomes "Data Source=y;". A Provider entry without a
            // trailing semicolon does not match.
            string connectionString = (string)executorResponse.Result;

            // try to get rid of provider when connecting from non windows web applications 
            connectionString = Regex.Replace(connectionString, "Provider=[^;]+;", string.Empty);

            var response = new ConnectionResponse
            {
                Method = request.Method,
                ConnectionString = connectionString
            };

            // Only the Type is logged, because Subtype and Key are not part of this endpoint's log
            // line.
            _logger.LogInformation($"[{path}]: Success ({request.Method.Type}).");
            return Ok(response);
        }
    }
}
