/*
 * Translates form parameters between BiroLang's pipe-delimited lines and ParametersElement models.
 * ToBiroLang writes one Code|value line per element. FromBiroLang reads each line into an element
 * and collects the elements into groups keyed by the group label field.
 */
using System.Collections.Generic;
using si.renvilio.next.api_dll.models;
using System;
namespace si.renvilio.next.api_dll.conversion
{
  public static class ParametersConverter {
    
    public static string ToBiroLang(List<ParametersElement> elements) {
      string converted = string.Empty;

      foreach (ParametersElement element in elements) {
        string param = element.Value;
        switch (element.Type) {
          case "HourPicker":
            // Hour pickers send only the hour, so "08:30" becomes "08" and "23:59" becomes "24".
            param = param == "23:59" ? "24" : param.Split(':')[0];
            break;
          case "RadioButton":
          case "CheckBox":
            // Checked radio buttons and check boxes become "-1", and any other value becomes an
            // empty string.
            param = param == "true" ? "-1" : string.Empty;
            break;
          default:
            break;
        }

        converted += $"{element.Code}|{param}{Environment.NewLine}"; 
      }

      return converted;
    }
    
    public static List<ParametersGroup> FromBiroLang(string value) {
      char[] newLineChar = Environment.NewLine.ToCharArray();
      string[] lines = value.Split(newLineChar, StringSplitOptions.RemoveEmptyEntries);
      List<ParametersGroup> groups = new List<ParametersGroup>();
      foreach (string t in lines)
      {
        string[] parts = t.Split('|');
        ParametersElement element = new ParametersElement
        {
          Code = parts[0],
          Label = parts[1],
        };
        element.SetType(parts[2]);
        element.SetValue(parts[3]);
        element.SetDataSet(parts[4]);
        element.SetHasEvent(parts[7]);
        // Field 6 is passed alike to the read-only, button, alignment, fixed-font, minimum and
        // maximum setters.
        element.SetReadOnly(parts[6]);
        element.SetHasButton(parts[6]);
        element.SetCodeListKeyCode(parts[9]);
        // When a line has fewer than eleven fields, parts[10] throws and the key column is set to
        // an empty string instead.
        try {
          element.SetCodeListKeyColumn(parts[10]);
        }
        catch(Exception){
          element.SetCodeListKeyColumn("");
        }

        element.SetTextAlignment(parts[6]);
        element.SetFixFont(parts[6]);
        element.SetMinValue(parts[6]);
        element.SetMaxValue(parts[6]);

        string groupLabel = parts[5];
        // Groups are matched by exact label in a linear search and keep the order in which their
        // labels first appear.
        ParametersGroup group = GetExistingGroup(groups, groupLabel);
        if (group == null)
        {
          group = new ParametersGroup
          {
            Label = groupLabel,
          };

          // Only the first element of a new group decides whether that group becomes a RadioGroup.
          if (element.Type == "RadioButton")
          {
            group.Type = "RadioGroup";
          }

          groups.Add(group);
        }
        group.AddElement(element);
      }

      return groups;
    }
    private static ParametersGroup GetExistingGroup(List<ParametersGroup> groups, string label)
    {
      foreach (ParametersGroup group in groups)
      {
        if (group.Label == label)
        {
          return group;
        }
      }

      return null;
    }
  }
}
