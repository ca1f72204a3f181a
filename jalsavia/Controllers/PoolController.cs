/*
 * Exposes the pool over HTTP. A mode is set first; callers then ask for an instance or the
 * version, and each request goes to one spawner chosen from that mode. Controllers are created per
 * request, so the configuration, mode and spawner live in static fields shared by all requests.
 * The first controller built stores the configuration and kills Renvilio processes left from an
 * earlier run.
 */
using System;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;

using si.renvilio.next.common.conversion;
using si.renvilio.next.common_proxy_standard.models;
using jalsavia.renvilio;
using jalsavia.renvilio.spawner;

using System.Text;

namespace jalsavia.Controllers
{
    [Produces("application/json", "text/plain")]
    [Route("api/pool")]
    [ApiController]
    public class PoolController : ControllerBase
    {
        private ILogger<PoolController> _logger;

        /// <summary>
        /// RenvilioInstance reads this when it looks up the executable path, so it must be set
        /// before any instance starts.
        /// </summary>
        public static IConfiguration _config = null;
        public static string RENVILIO_MODE = "";
        public static IRenvilioSpawner spawner = null;
        public static bool KRNEKI = false;

        public PoolController(ILogger<PoolController> logger, IConfiguration configuration)
        {
            // Only the first construction stores the configuration and clears leftover processes;
            // later requests reuse both.
            if (_config == null)
            {
                _config = configuration;
                RenvilioInstanceManager.KillRemainingRenvilios();
            }
            _logger = logger;
        }

        [HttpGet("get-instance", Name = "GetInstance")]
        public ActionResult<string> GetInstance([FromHeader] string executorIdentifier, [FromHeader] string info)
        {
            VerifyThatRenvilioModeIsSet();
            SetSpawnerIfNotSet();
            DllInfo dllInfo = HttpConverter.DecodeAndDeserialize<DllInfo>(info, Encoding.UTF8);
            try
            {
                // Returns the peer id of the assigned instance. A RenvilioLoginException becomes a
                // 400 response carrying its message, while any other exception propagates.
                string guid = spawner.GetInstance(executorIdentifier, dllInfo);
                return Ok(guid);
            } catch(common.exceptions.RenvilioLoginException ex)
            {
                return BadRequest(ex.Message);
            }

        }

        [HttpGet("set-mode", Name = "SetMode")]
        public void SetMode([FromHeader] string mode)
        {
            RENVILIO_MODE = mode;
            _logger.LogInformation("Renvilio mode has been set to "+mode);
            // If a spawner already exists, changing the mode does not replace it, because
            // SetSpawnerIfNotSet only fills an empty slot.
            SetSpawnerIfNotSet();
        }

        [HttpGet("get-version", Name = "GetVersion")]
        public string GetVersion()
        {
            SetSpawnerIfNotSet();
            return spawner.GetVersion();
        }

        /// <summary>
        /// When KRNEKI is true, a new KrnekiRenvilioSpawner replaces the spawner on every call.
        /// Otherwise the spawner is chosen once from the mode ("DLL" gives buffered, "DLLNEXT"
        /// gives simple) and then kept. With no spawner and any other mode, including empty, it
        /// throws.
        /// </summary>
        private void SetSpawnerIfNotSet()
        {
            if (KRNEKI)
            {
                spawner = new KrnekiRenvilioSpawner();
                return;
            }
            if (spawner == null && RENVILIO_MODE == "DLL")
            {
                spawner = new BufferedRenvilioSpawner(_logger);
                return;
            }
            if (spawner == null && RENVILIO_MODE == "DLLNEXT")
            {
                spawner = new SimpleRenvilioSpawner();
                return;
            }
            if (spawner == null)
            {
                throw new Exception("Renvilio mode not recognized");
            }
        }

        private void VerifyThatRenvilioModeIsSet()
        {
            // GetInstance runs this check but GetVersion does not, so there an unset mode surfaces
            // as "Renvilio mode not recognized" unless KRNEKI is on.
            if (RENVILIO_MODE == "")
            {
                string message = "Renvilio mode has not been set before calling GetInstance!";
                _logger.LogInformation(message);
                throw new Exception(message);
            }
        }

    }
}
