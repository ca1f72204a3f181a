/*
 * Holds one table cell's text and display settings, turning raw codes into names on assignment.
 * Alignment codes map to left/center/right and top/middle/bottom. Special indicator strings given
 * as colors set Type to Header or Sum, and all other color values are stored as converted by
 * ColorConverter.OleToHex.
 */
using System;
using System.Collections.Generic;

using si.renvilio.next.common.conversion;

namespace si.renvilio.next.api_dll.models
{
  public class DataColumn
  {
    private string _value = string.Empty;
    private string _horizontalAlignment = "left";
    private string _verticalAlignment = "middle";
    private string _foregroundColor = "#000000";
    private string _backgroundColor = "#FFFFFF";
    /// <summary>
    /// Keys are the raw alignment codes; an unknown code leaves the previous alignment, initially
    /// left, in place.
    /// </summary>
    private readonly Dictionary<string, string> _horizontalAlignments = new Dictionary<string, string>()
    {
      { "2", "left" },
      { "3", "center" },
      { "4", "right" }
    };

    private readonly Dictionary<string, string> _verticalAlignments = new Dictionary<string, string>()
    {
      { "1", "top" },
      { "2", "middle" },
      { "3", "bottom" }
    };
    /// <summary>
    /// A color value equal to one of these marks the cell type instead of setting a color, so the
    /// color keeps its previous value.
    /// </summary>
    private readonly string[] _header_indicators = { "clrHdrFnt", "clrHdrBgd" };
    private readonly string[] _sum_indicators = { "ctlSumFont", "ctlSumBgd" };

    public string Type { get; set; } = "Normal";
    public string Value
    {
      get
      {
        return _value;
      }
      set
      {
        // Newlines become spaces so the cell text stays on one line; a null value throws on
        // Replace.
        _value = value.Replace(Environment.NewLine, " ");
      }
    }
    public string HorizontalAlignment
    {
      get
      {
        return _horizontalAlignment;
      }
      set
      {
        if (_horizontalAlignments.ContainsKey(value)) _horizontalAlignment = _horizontalAlignments[value];
      }
    }
    public string VerticalAlignment
    {
      get
      {
        return _verticalAlignment;
      }
      set
      {
        if (_verticalAlignments.ContainsKey(value)) _verticalAlignment = _verticalAlignments[value];
      }
    }
    public bool FontBold { get; set; }
    public string ForegroundColor
    {
      get
      {
        return _foregroundColor;
      }
      set
      {
        // Header indicators are checked first, so for example "clrHdrBgd" sets Type to Header and
        // the foreground stays "#000000".
        if (Array.IndexOf(_header_indicators, value) >= 0) Type = "Header";
        else if (Array.IndexOf(_sum_indicators, value) >= 0) Type = "Sum";
        else _foregroundColor = ColorConverter.OleToHex(value);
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
        if (Array.IndexOf(_header_indicators, value) >= 0) Type = "Header";
        else if (Array.IndexOf(_sum_indicators, value) >= 0) Type = "Sum";
        else _backgroundColor = ColorConverter.OleToHex(value);
      }
    }

    public void SetFontBold(string value)
    {
      // Only the exact string "-1" means bold; anything else, including "1", clears it.
      FontBold = (value == "-1");
    }
  }
}
