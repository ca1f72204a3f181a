/*
 * Serves one GET at api/sqlserver that returns whatever BiroRegistry.Get yields for the key
 * "SQLServer", as JSON or plain text.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using si.renvilio.next.common.biro;
using si.renvilio.next.common.logging;
using si.renvilio.next.common.serialization;

namespace si.renvilio.next.proxy_local.controllers
{
    [Produces("application/json", "text/plain")]
    [Route("api/sqlserver")]
    [ApiController]
    public class SqlServerController : Controller
    {
        [HttpGet("", Name = "GetSqlServer")]
        public ActionResult<string> GetSqlServer([FromHeader] string executorIdentifier, [FromHeader] string info)
        {
                return BiroRegistry.Get("SQLServer");
        }

    }
}
