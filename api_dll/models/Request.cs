/*
 * Base request with a Method that validation requires and an optional Language string.
 */
using System.ComponentModel.DataAnnotations;

using si.renvilio.next.executor.models;

namespace si.renvilio.next.api_dll.models
{
    public class Request
    {
        [Required]
        public Method Method { get; set; }
        public string Language { get; set; }
    }
}
