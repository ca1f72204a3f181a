/*
 * A Request that must also carry a POSParameters object to pass validation.
 */
using System.ComponentModel.DataAnnotations;

namespace si.renvilio.next.api_dll.models
{
  public class POSRequest : Request
  {
    [Required]
    public POSParameters Parameters { get; set; }
  }
}
