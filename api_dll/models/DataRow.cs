/*
 * Holds one table row as an ordered list of DataColumn cells, initially empty, which AddColumn
 * appends to.
 */
using System.Collections.Generic;

namespace si.renvilio.next.api_dll.models
{
  public class DataRow
  {
    public List<DataColumn> Columns { get; set; } = new List<DataColumn>();

    public void AddColumn(DataColumn column)
    {
      Columns.Add(column);
    }
  }
}
