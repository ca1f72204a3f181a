/*
 * Request parameters: a Type that validation requires and an optional Value.
 */
using System.ComponentModel.DataAnnotations;

namespace si.renvilio.next.api_dll.models
{
  public class POSParameters
  {
    [Required]
    public string Type { get; set; }
    public string Value { get; set; }
  }
}
