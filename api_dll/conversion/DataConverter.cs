/*
 * Converts a JSON-serialized ADO recordset into a models.Data table. Rows whose first column
 * starts with a marker carry column widths, which are converted to scaled pixel widths. Every
 * other row is a data row whose raw columns come in value/metadata pairs and become styled
 * DataColumn cells.
 */
using System.Collections.Generic;
using System.Linq;
using si.renvilio.next.common.conversion;
using si.renvilio.next.common.serialization;
using si.renvilio.next.executor.models;

namespace si.renvilio.next.api_dll.conversion
{
  public static class DataConverter {
    
    private const string COLUMN_WIDTHS_INDICATOR = "#$#$#$";

    public static models.Data FromBiroLang(string value) {
      AdoRS rs = Serializer.FromJson<AdoRS>(value);
      models.Data data = new models.Data();
      
      foreach (AdoRSRow row in rs.Rows) {
        
        string rowValue = row.Columns[0].Value;
        
        // A widths row is never added as data; if several appear, the last one overwrites the
        // earlier widths.
        if (rowValue.StartsWith(COLUMN_WIDTHS_INDICATOR)) {
          data.ColumnWidths = GenerateColumnWidths(rowValue, row.Columns.Count);
          continue;
        }

        models.DataRow dataRow = new models.DataRow();
        GenerateColumns(dataRow, row);
        data.AddRow(dataRow);
      }

      return data;
    }

    private static List<int> GenerateColumnWidths(string rawColumnWidths, int columnCount) {
      // Strips the marker and the final character, then splits on semicolons: "#$#$#$100;200;"
      // gives Substring(6, 7) = "100;200", so the widths are 100 and 200.
      string[] rawWidthStrings = rawColumnWidths.Substring(COLUMN_WIDTHS_INDICATOR.Length, rawColumnWidths.Length - COLUMN_WIDTHS_INDICATOR.Length - 1).Split(';');
      
      var rawWidths = rawWidthStrings.Select(width => double.Parse(width));      
      // Each width is converted from twips to pixels, rounded, multiplied by 1.9 and then
      // converted to int.
      var twipsToPixelWidths = rawWidths.Select(val => System.Convert.ToInt32(1.9 * System.Math.Round(DimensionsConverter.TwipsToPixels(val))));      
      
      return twipsToPixelWidths.ToList();
    }

    private static void GenerateColumns(models.DataRow row, AdoRSRow rawRow) {
      // Even indexes hold cell values and the next odd index holds that cell's metadata, so four
      // raw columns make two cells.
      for (int i = 0; i < rawRow.Columns.Count; i += 2) {
        models.DataColumn column = new models.DataColumn { Value = rawRow.Columns[i].Value };
        GenerateMetadata(column, rawRow.Columns[i + 1].Value);
        row.AddColumn(column);
      }
    }

    private static void GenerateMetadata(models.DataColumn column, string rawMetadata) {
      if (!string.IsNullOrEmpty(rawMetadata)) {
        char[] lineBreak = System.Environment.NewLine.ToCharArray();
        // Metadata lines give horizontal alignment, vertical alignment, bold flag, foreground
        // colour and background colour, in that order. Because empty entries are dropped, an empty
        // line shifts every later value up by one position.
        string[] values = rawMetadata.Split(lineBreak, System.StringSplitOptions.RemoveEmptyEntries);
        
        column.HorizontalAlignment = values[0];
        column.VerticalAlignment = values[1];
        column.SetFontBold(values[2]);
        column.ForegroundColor = values[3];
        column.BackgroundColor = values[4];
      }
    }
  }
}
