/*
 * Groups ParametersElement items under a label and type; AddElement appends to Elements, which
 * starts empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace si.renvilio.next.api_dll.models
{
  public class ParametersGroup
  {
    public string Label { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public List<ParametersElement> Elements { get; set; } = new List<ParametersElement>();

    #region Add methods

    public void AddElement(ParametersElement element)
    {
      Elements.Add(element);
    }

    #endregion
  }
}
