/*
 * Answers GET api/Test with a fixed object whose Name is ApiDll and reads no input.
 */
using Microsoft.AspNetCore.Mvc;

namespace si.renvilio.next.api_dll.controllers
{

    [Route("api/[controller]")]
    [ApiController]
    public class TestController : ControllerBase
    {
        [HttpGet]
        public IActionResult Get(){
            return Ok( new { Name = "ApiDll" } );
         }
    }
}
