/*
 * Holds one POS element's index, status, colors, description and tag, translating raw values on
 * assignment. One-letter status codes map to names such as Occupied or Vacant, and non-empty
 * colors are stored as converted by ColorConverter.OleToHex. Unknown status codes throw, while a
 * null or empty status or color leaves the current value.
 */
using System.Collections.Generic;

using si.renvilio.next.common.conversion;

namespace si.renvilio.next.api_dll.models
{
  public class POSElement
  {
    private string _status = string.Empty;
    private string _backgroundColor = "#FFFFFF";
    private string _foregroundColor = "#000000";

    /// <summary>
    /// Keys are the raw status letters; the lookup is case-sensitive, so "z" is not accepted.
    /// </summary>
    private readonly Dictionary<string, string> _statuses = new Dictionary<string, string>()
    {
      { "Z", "Occupied" },
      { "A", "Active" },
      { "P", "Vacant" },
      { "N", "Numbered" }
    };

    public int Index { get; set; }
    public string Status
    {
      get
      {
        return _status;
      }
      set
      {
        // Null or empty leaves the status as it is (initially empty); a non-empty letter not in
        // the table throws KeyNotFoundException with the code in the message.
        if (value != null && _statuses.ContainsKey(value)) _status = _statuses[value];
        else if (!string.IsNullOrEmpty(value)) throw new System.Collections.Generic.KeyNotFoundException(string.Format("Neustrezna oznaka statusa: {0}", value));
      }
    }
    public string BackgroundColor
    {
      get
      {
        return _backgroundColor;
      }
      set
      {
        // Empty or null input keeps the previous color, initially white.
        if (!string.IsNullOrEmpty(value))
        {
          _backgroundColor = ColorConverter.OleToHex(value);
        }
      }
    }
    public string ForegroundColor
    {
      get
      {
        return _foregroundColor;
      }
      set
      {
        if (!string.IsNullOrEmpty(value))
        {
          _foregroundColor = ColorConverter.OleToHex(value);
        }
      }
    }
    public string Description { get; set; } = string.Empty;
    public string Tag { get; set; } = string.Empty;
  }
}
