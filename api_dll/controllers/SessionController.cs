namespace api_dll.controllers
{
    using System.Text;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Logging;
    using si.renvilio.next.api_dll.helpers;
    using si.renvilio.next.api_dll.logic;
    using si.renvilio.next.common.conversion;
    using si.renvilio.next.common_proxy_standard.models;

    /// <summary>
    /// Contains logic regarding session.
    /// </summary>
    [Produces("application/json", "text/plain")]
    [Route("api/dll/[controller]/[action]")]
    public class SessionController : ControllerBase
    {
        /// <summary>
        /// Injected from the singleton registration, so all requests see the same client set.
        /// </summary>
        private readonly ExecutorController _executorController;
        private readonly IConfiguration _configuration;
        private readonly ILogger<SessionController> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionController"/> class.
        /// </summary>
        /// <param name="executorController">Executor controller object.</param>
        /// <param name="configuration">Configuration object.</param>
        /// <param name="logger">Logging handler object to output log messages.</param>
        public SessionController(ExecutorController executorController, IConfiguration configuration,
            ILogger<SessionController> logger)
        {
            _executorController = executorController;
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// Checks whether or not session exists and is active.
        /// </summary>
        /// <param name="info">Executor info object.</param>
        /// <returns>
        /// Information about session (true if session active, else false).
        /// </returns>
        /// <response code="200">Success.</response>
        [HttpGet]
        public IActionResult IsActive([FromHeader] string info)
        {
            // Used only as a prefix in the log message.
            string path = Request.Path.Value;

            // parse request
            var dllInfo = HttpConverter.DecodeAndDeserialize<DllInfo>(info, Encoding.UTF8);
            // The client key is derived from the decoded "info" header and must match the key the
            // executor stores.
            string client = ExecutorIdentifier.FromDllInfo(dllInfo);

            // Only checks membership; it does not create or refresh a session.
            bool active = _executorController.HasClient(client);

            // The client is logged through NormalizeToken(20), not as the raw identifier.
            _logger.LogInformation($"[{path}]: Success (session {(active ? "is" : "is not")} " +
                                   $"active for client {client.NormalizeToken(20)}).");

            // Both outcomes return 200 with a boolean body, so an inactive session is not an error
            // status.
            return Ok(active);
        }
    }
}
