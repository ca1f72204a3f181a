/*
 * Pairs a numeric Id with a label; the Id can only be set from a string through SetId.
 */
using si.renvilio.next.common.conversion;

namespace si.renvilio.next.api_dll.models
{
  public class POSPair
  {
    public int Id { get; private set; }
    public string Label { get; set; } = string.Empty;

    public void SetId(string value)
    {
      try
      {
        Id = TypeConverter.StringToInteger(value);
      }
      catch (System.FormatException)
      {
        // Only format failures are rewrapped, with the offending value in the message; other
        // exceptions from the conversion are not caught.
        throw new System.FormatException(string.Format("Neustrezna oznaka metode plačila: {0}", value));
      }
    }
  }
}
