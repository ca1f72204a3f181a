/*
 * Holds a table as optional column widths plus a list of DataRow rows; AddRow appends to Rows,
 * which starts empty.
 */
using System.Collections.Generic;

namespace si.renvilio.next.api_dll.models
{
  public class Data
  {
    public List<int> ColumnWidths { get; set; }
    public List<DataRow> Rows { get; set; } = new List<DataRow>();

    public void AddRow(DataRow row)
    {
      Rows.Add(row);
    }
  }
}
