/*
 * Runs a list of POS requests one after another through POSController.POS and returns their
 * responses as one JSON array in request order. Any failure aborts the whole batch, including a
 * single result that is not an OK object. The catch logs the headers with a summary of each
 * request and answers 400 with a fixed message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using si.renvilio.next.api_dll.controllers;
using si.renvilio.next.api_dll.models;
using si.renvilio.next.common_proxy_standard.models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace bnxt_api_dll.controllers
{
    [Produces("application/json", "text/plain")]
    [Route("api/dll/[controller]")]
    public class BatchController : ControllerBase
    {
        private readonly POSController posController;
        private readonly ILogger<BatchController> logger;

        public BatchController(POSController posController, ILogger<BatchController> logger)
        {
            this.posController = posController;
            this.logger = logger;
        }

        [HttpPost]
        public IActionResult Batch([FromHeader] string info, [FromHeader] string proxystart_time, [FromBody] List<POSRequest> request)
        {
            try{
           
            List<IActionResult> actionResults = new List<IActionResult>();
            for (int i = 0; i < request.Count; i++)
            {
                // POS is called directly rather than over HTTP, so the header strings are passed
                // through as received.
                var posResult = posController.POS(info, proxystart_time, request[i]);
                actionResults.Add(posResult);
            }
            // A 500 status or a file result from POS makes the as-cast yield null, so reading
            // Value throws and control lands in the catch.
            POSResponse[] posResponses = actionResults
                .Select(x => (POSResponse)(x as OkObjectResult).Value)
                .ToArray();
            return Ok(posResponses);
            }
            catch(Exception e)
            {

                string errorVals = "";
                // This is guarded separately because request itself may be null or hold null
                // parts, which can be the same input that caused the outer failure.
                try
                {
                    errorVals = string.Join(" ", 
                        request
                        .Select(x => x.Method.Name + x.Method.Subtype + x.Parameters)
                        .ToList());
                }
                catch (Exception)
                {
                    errorVals = "specs_error_could_not_retrieve";
                }

                logger.LogError($"ERROR: {info} {proxystart_time} { errorVals} \n\n\n"+ e.Message + e.StackTrace );
                return BadRequest("Server error. please log in again.");
            }
        
        }
    }
}
