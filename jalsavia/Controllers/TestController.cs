/*
 * Answers GET api/test with a fixed JSON object holding only the service name, without touching
 * the pool.
 */
using Microsoft.AspNetCore.Mvc;

namespace jalsavia.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class TestController : ControllerBase
    {
        [HttpGet]
        public IActionResult Get()
        {
            return Ok(new
            {
                name = "JalsaVia"
            });
        }
    }

}
