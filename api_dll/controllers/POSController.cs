/*
 * Handles one POS call. The info header is decoded into DllInfo, the body becomes an
 * ExecutorRequest with a type/value content map, the executor runs it, and the result string is
 * converted into the POSResponse field chosen by Method.Type and Method.Subtype. An unsuccessful
 * executor response becomes a 500 carrying its message, and key or format errors during conversion
 * become a 500 naming the request. The File subtype returns a raw octet stream instead of JSON.
 * Only JSON paths that reach the end write a [TIME] log line with the elapsed milliseconds and the
 * result length.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System;
using si.renvilio.next.executor.models;
using si.renvilio.next.common_proxy_standard.models;
using si.renvilio.next.api_dll.models;
using System.Diagnostics;
using System.Text;
using si.renvilio.next.common.serialization;
using si.renvilio.next.common.conversion;
using si.renvilio.next.common;
using System.IO;

namespace si.renvilio.next.api_dll.controllers
{
    [Produces("application/json", "text/plain")]
    [Route("api/dll/[controller]")]
    public class POSController : ControllerBase
    {
        private readonly logic.ExecutorController _executorController;
        private readonly IConfiguration _configuration;
        private readonly ILogger<POSController> _logger;
        public POSController(logic.ExecutorController executorController, IConfiguration configuration, ILogger<POSController> logger)
        {
            _executorController = executorController;
            _configuration = configuration;
            _logger = logger;
        }

        [HttpPost]
        public IActionResult POS([FromHeader] string info, [FromHeader] string proxystart_time, [FromBody] models.POSRequest request)
        {
            // JUST FOR MEASURING TIMES

            DateTime time = DateTime.Now;
            // The stopwatch starts before the request is built, so the elapsed time covers header
            // decoding, execution and conversion. It is read only on the final path, so early
            // returns log no timing.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            ExecutorRequest executorRequest = new ExecutorRequest
            {
                Info = HttpConverter.DecodeAndDeserialize<DllInfo>(info, Encoding.UTF8),
                Method = request.Method,
                Language = request.Language,
                Content = new Dictionary<string, dynamic> {
                    { "type", request.Parameters.Type },
                    { "value", request.Parameters.Value }
                }
            };

            _logger.Log(LogLevel.Information, "Start executor request");
            Console.WriteLine(DateTime.Now.ToString("hh:mm:ss.fff") + "Start executor request");
            ExecutorResponse res = _executorController.Execute(executorRequest, "...");
            // On failure the finish log is skipped and the executor's Message is sent as the 500
            // body.
            if (!res.Success)
            {
                string message = res.Message;

                return StatusCode(500, message);
            }
            _logger.Log(LogLevel.Information, "Finish executor request");

            POSResponse response = new POSResponse { Method = request.Method};
            // The error is copied only when non-empty, so a null or blank executor error leaves
            // the response field at its default.
            if(!String.IsNullOrEmpty(res.ErrorMessage)) { response.ErrorMessage = res.ErrorMessage; }


            // COLLECTFAILED is decided by Type before any Subtype handling and always returns
            // here, without a timing line.
            if (request.Method.Type == "COLLECTFAILED")
            {
                // This exact message means there is nothing to collect, so the response carries
                // only Method and any error message.
                if (res.Message == "no unretrieved records") { return Ok(response);}

                response.Invoice = conversion.POSConverter.InvoiceFromBiroLang(Serializer.FromJson<Dictionary<string, string>>(res.Result));
                // RETURN OK
                return Ok(response);
            } 
            
            try
            {


                // A subtype with no case leaves the response holding only Method and ErrorMessage,
                // and it still returns 200.
                switch (request.Method.Subtype)
                {
                    case "Get":
                        // GetPOSKupec results are passed through unparsed in Info, while other Get
                        // types are converted into elements.
                        if (request.Parameters.Type == "GetPOSKupec")
                        {
                            response.Info = res.Result;
                        }
                        else
                        {
                            response.Get = conversion.POSConverter.ElementsFromBiroLang(res.Result);
                        }

                        break;
                    case "Data":
                        response.Data = conversion.POSConverter.DataFromBiroLang(res.Result.ToString());

                        break;
                    case "Info":
                    case "LastInvoice":
                        response.Info = res.Result;
                        break;
                    case "PaymentMethods":
                    case "DiscountTypes":
                        response.PairList = conversion.POSConverter.PairListFromBiroLang(res.Result);
                        break;
                    case "CreateInvoiceLocal":
                    case "RecreateInvoiceLocal":
                        response.Invoice = conversion.POSConverter.InvoiceFromBiroLang(Serializer.FromJson<Dictionary<string, string>>(res.Result));
                        break;
                    case "SendOrderLocal":
                        response.Invoice = conversion.POSConverter.OrderFromBiroLang(Serializer.FromJson<Dictionary<string, string>>(res.Result));
                        break;
                    case "ZObracun":
                    case "XObracun":
                    case "ZObracunPonoviOdVceraj":


                        // A result that contains Empty, or is shorter than 200 characters, is
                        // treated as a message rather than a report. For example, a 150-character
                        // text gives an empty invoice with that text as ErrorMessage, while a
                        // 2000-character result is split on newlines and parsed.
                        if (res.Result.Contains("Empty"))
                        {
                            response.Invoice = new POSInvoice();
                            response.ErrorMessage = res.Result.ToString();
                        }
                        else if (res.Result.Length < 200)
                        {
                            response.Invoice = new POSInvoice();
                            response.ErrorMessage = res.Result.ToString();
                        }                        
                        else
                        {
                            response.Invoice = conversion.POSConverter.InvoiceFromObracun(res.Result.Split("\n"));
                        }


                        break;
                    case "File":
                        // This returns directly, so the path skips the timing log and the JSON
                        // response object.
                        MemoryStream stream = StreamConverter.StringToStream(res.Result.ToString() , 1250);

                        return new FileStreamResult(stream, "application/octet-stream");            
                }
            }
            catch (Exception e) when (e is KeyNotFoundException || e is FormatException )
            {
                // Only key and format errors from conversion become a 500 here, with type, subtype
                // and parameters appended. Any other exception leaves the action.
                string errorMessage = $"{e.Message} " + $"({request.Method.Type} | {request.Method.Subtype} | {request.Parameters.Type} | {request.Parameters.Value}).";
                return StatusCode(500, errorMessage);
            }


            // JUST FOR MEASURING TIME
            sw.Stop();
            long elapsedMilliseconds = sw.ElapsedMilliseconds;
            string parametersType = request.Parameters.Type;
            string deviceIdentifier = executorRequest.Info.DeviceIdentifier;
            string broadcastPort = CommonGlobals.LOCAL_BROADCAST_PORT.ToString();
            // The length is measured on the raw executor result, not on the converted response.
            int resultLength = res.Result.ToString().Length;
            _logger.LogInformation($"[TIME] {deviceIdentifier} {broadcastPort} {parametersType} false {proxystart_time} {time.ToString("yyyy-MM-dd HH:mm:ss.fff")} {elapsedMilliseconds} {resultLength}");


            // RETURN OK
            return Ok(response);
        }

    }
}
