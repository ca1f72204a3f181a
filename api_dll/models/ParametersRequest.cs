/*
 * A Request that must carry a list of ParametersElement values to pass validation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace si.renvilio.next.api_dll.models
{
    public class ParametersRequest : Request
    {
        [Required]
        public List<ParametersElement> Parameters { get; set; }
    }
}
