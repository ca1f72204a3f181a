/*
 * Handles the navigation endpoints. Each action follows the same path: it validates the bound
 * body, decodes the DllInfo from the info header, builds an ExecutorRequest and passes it to the
 * shared ExecutorController. It then turns the string result into model objects with
 * NavigationConverter. A validation failure returns 400, and a failed execution returns 500 with
 * the executor's message. Every outcome is logged with the request path as a prefix.
 */
namespace api_dll.controllers
{
    using System.Collections.Generic;
    using System.Text;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Logging;
    using si.renvilio.next.api_dll.conversion;
    using si.renvilio.next.api_dll.logic;
    using si.renvilio.next.api_dll.models;
    using si.renvilio.next.common.conversion;
    using si.renvilio.next.common_mvc.errors;
    using si.renvilio.next.common_proxy_standard.models;
    using si.renvilio.next.executor.models;

    /// <summary>
    /// Contains logic regarding navigation in Executor.
    /// </summary>
    [Produces("application/json", "text/plain")]
    [Route("api/dll/[controller]")]
    public class NavigationController : ControllerBase
    {
        /// <summary>
        /// Startup registers this as a singleton, so every request shares one instance.
        /// </summary>
        private readonly ExecutorController _executorController;
        private readonly IConfiguration _configuration;
        private readonly ILogger<NavigationController> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationController"/> class.
        /// </summary>
        /// <param name="executorController">Executor controller object.</param>
        /// <param name="configuration">Configuration object.</param>
        /// <param name="logger">Logging handler object to output log messages.</param>
        public NavigationController(ExecutorController executorController, IConfiguration configuration,
            ILogger<NavigationController> logger)
        {
            _executorController = executorController;
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// Executes a Navigation using the configuration in the request body.
        /// </summary>
        /// <param name="info">Executor info object.</param>
        /// <param name="request">Request object.</param>
        /// <returns>Success or error response.</returns>
        /// <response code="200">Success.</response>
        /// <response code="400">Bad argument configuration in request.</response>
        /// <response code="500">Unexpected internal server error.</response>
        [HttpPost]
        public IActionResult Navigation([FromHeader] string info, [FromBody] NavigationRequest request)
        {
            // The path serves as the log prefix and is also passed to Execute.
            string path = Request.Path.Value;

            if (!ModelState.IsValid)
            {
                // An unrecognised Client value makes the Client setter leave the field empty, so
                // [Required] fails with the standard message checked below. For example, "iOS"
                // gives "The Client field is required."
                string error = this.FindFirstModelStateError();

                // return better messages for required client validation
                if (error == "The Client field is required.")
                {
                    // Replaces the generic message with a fixed, client-specific text.
                    error = "Neustrezna oznaka klienta";
                }

                // A 400 is returned only when a message was found. An invalid state with an empty
                // message falls through, and the request is processed.
                if (!string.IsNullOrEmpty(error))
                {
                    // The null-conditional operators are needed because request or its Method may
                    // be null when the body failed to bind.
                    error += $" ({request?.Method?.Type} | {request?.Method?.Subtype}).";
                    _logger.LogWarning($"[{path}]: {error}");
                    return BadRequest(error);
                }
            }

            // parse request
            DllInfo dllInfo = HttpConverter.DecodeAndDeserialize<DllInfo>(info, Encoding.UTF8);

            // By this point Client has already been mapped by NavigationRequest. "Web" becomes
            // "WWW", which gives the type "InterfaceWWW", and "Android" gives "InterfaceAndroid".
            var executorRequest = new ExecutorRequest
            {
                Info = dllInfo,
                Method = request.Method,
                Language = request.Language,
                Content = new Dictionary<string, object>
                {
                    ["type"] = "Interface" + request.Client
                }
            };

            // The executor receives the user name from the decoded header as its parameters.
            executorRequest.Content.Add("parameters", dllInfo.UserName);

            // The executor's result must be a string, because it is cast to string below.
            ExecutorResponse executorResponse = _executorController.Execute(executorRequest, path);

            // check status
            if (!executorResponse.Success)
            {
                // Unlike a validation error, a failed execution is reported as a server error,
                // with code 500.
                string message = executorResponse.Message;
                _logger.LogWarning($"[{path}]: {message}");
                return StatusCode(500, message);
            }

            // NavigationConverter turns the string result into a tree of NavigationElement
            // objects, which are linked through Children.
            var response = new NavigationResponse
            {
                Method = request.Method,
                Navigation = NavigationConverter.HierarchyFromBiroLang((string)executorResponse.Result)
            };

            // Logs the method, the interface type that was built and the mapped client value.
            _logger.LogInformation($"[{path}]: Success " +
                                   $"({request.Method.Type} | {request.Method.Subtype} | " +
                                   $"{executorRequest.Content["type"]} | {request.Client}).");
            return Ok(response);
        }

        /// <summary>
        /// Executes a NavigationItemDescription using the configuration in the request body.
        /// </summary>
        /// <param name="info">Executor info object.</param>
        /// <param name="request">Request object.</param>
        /// <returns>Success or error response.</returns>
        /// <response code="200">Success.</response>
        /// <response code="400">Bad argument configuration in request.</response>
        /// <response code="500">Unexpected internal server error.</response>
        [HttpPost("itemDescription")]
        public IActionResult NavigationItemDescription([FromHeader] string info,
            [FromBody] NavigationItemDescriptionRequest request)
        {
            // The path serves as the log prefix and is also passed to Execute.
            string path = Request.Path.Value;

            // Unlike Navigation, no message is rewritten here. Id has no [Required], so a missing
            // Id reaches the executor as null.
            if (!ModelState.IsValid)
            {
                string error = this.FindFirstModelStateError();
                if (!string.IsNullOrEmpty(error))
                {
                    error += $" ({request?.Method?.Type} | {request?.Method?.Subtype}).";
                    _logger.LogWarning($"[{path}]: {error}");
                    return BadRequest(error);
                }
            }

            // parse request
            var executorRequest = new ExecutorRequest
            {
                Info = HttpConverter.DecodeAndDeserialize<DllInfo>(info, Encoding.UTF8),
                Method = request.Method,
                Language = request.Language,
                Content = new Dictionary<string, object>
                {
                    ["id"] = request.Id
                }
            };

            // The Id is sent to the executor under the "id" content key.
            ExecutorResponse executorResponse = _executorController.Execute(executorRequest, path);

            // check status
            if (!executorResponse.Success)
            {
                // A failed execution returns 500 with the executor's message.
                string message = executorResponse.Message;
                _logger.LogWarning($"[{path}]: {message}");
                return StatusCode(500, message);
            }

            // The string result is converted into one NavigationItemDescriptionElement holding a
            // Type and a Key.
            var response = new NavigationItemDescriptionResponse
            {
                Method = request.Method,
                Element = NavigationConverter.ItemDescriptionFromBiroLang((string)executorResponse.Result)
            };

            // Logs the method and the requested Id.
            _logger.LogInformation($"[{path}]: Success " +
                                   $"({request.Method.Type} | {request.Method.Subtype} | {executorRequest.Content["id"]}).");
            return Ok(response);
        }
    }
}
