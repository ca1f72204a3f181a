/*
 * Writes a client-supplied timing string to the log with a [TIME] CLIENT prefix, next to the
 * [TIME] lines that POSController writes, then answers with an empty 200.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;

namespace si.renvilio.next.api_dll.controllers
{

    [Produces("application/json", "text/plain")]
    [Route("api/dll/[controller]")]
    [ApiController]
    public class TimeController : ControllerBase
    {
        private readonly ILogger<TimeController> _logger;
        public TimeController(ILogger<TimeController> logger)
        {
            _logger = logger;
        }

        [HttpPost]
        public IActionResult Time([FromBody] TimeModel some)
        {
            _logger.LogInformation("[TIME] CLIENT " + some.Content);

            return Ok();
        }
    }

    public class TimeModel
    {
        /// <summary>
        /// Under ApiController, a body that lacks Content is rejected with 400 before the action
        /// runs.
        /// </summary>
        [Required]
        public string Content { get; set; }
    }
}
