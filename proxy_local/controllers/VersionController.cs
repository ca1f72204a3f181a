/*
 * Returns the contents of a version.txt file, trying four locations in turn and answering with the
 * first one that can be read.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using si.renvilio.next.common.build;
using si.renvilio.next.common.serialization;

namespace si.renvilio.next.proxy_local.controllers
{
    [Produces("application/json", "text/plain")]
    [Route("api/version")]
    [ApiController]
    public class VersionController : Controller
    {
        private IConfiguration Configuration;

        public VersionController(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        [HttpGet("", Name = "Version")]
        public ActionResult<string> GetVersion([FromHeader] string executorIdentifier, [FromHeader] string info)
        {
            // Each failed read is swallowed and the next path is tried; the first path is under
            // the solution folder, and the others are relative to the process working directory.
            try
            {
                //used in debug mode
                return System.IO.File.ReadAllText(Path.Combine(Build.SolutionPath, "runner_local/resources/version.txt"));
            }
            catch (Exception) { }

            try
            {
                //used in release mode
                return System.IO.File.ReadAllText("resources/version.txt");
            }
            catch (Exception) { }

            // If this read also fails, the final read below sits outside any try, so its exception
            // reaches the pipeline rather than producing an empty answer.
            try
            {
                //used in release mode when 'runner_local' and 'proxy_local' are in the separate direcories.
                return System.IO.File.ReadAllText("runner_local/bin/Release/resources/version.txt");
            }
            catch (Exception) { }

            //weird situation, 'proxy_local' app launched from it's own directory
            return System.IO.File.ReadAllText("../runner_local/bin/Release/resources/version.txt");
        }

    }
}
