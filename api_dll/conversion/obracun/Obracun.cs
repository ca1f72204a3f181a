/*
 * Holds the lines of a settlement report split into sections, one list per section heading. The
 * dictionary constructor takes the lists from an already parsed report, and the parameterless one
 * starts every section empty.
 */
using System.Collections.Generic;

namespace si.renvilio.next.api_dll.conversion.obracun
{
  internal class Obracun
  {
    public List<string> headerLines;
    public List<string> prodajaKoncnimKupcemLines;
    public List<string> bonLines;
    public List<string> prodajaDavcnimZavezancemLines;
    public List<string> naciniPlacilaLines;
    public List<string> prometPoOsebjuLines;
    public List<string> specifikacijaPopustovLines;
    public List<string> specifikacijaStevilaRacunovLines;
    public List<string> footerLines;
    
    public Obracun(Dictionary<string, List<string>> dict)
    {
      // Every heading key read here must exist in dict, or the indexer throws
      // KeyNotFoundException. The lists are shared with the dictionary, not copied.
      headerLines = dict["HEADER"];
      prodajaKoncnimKupcemLines = dict["Prodaja končnim kupcem"];
      bonLines = dict["Bon"];
      prodajaDavcnimZavezancemLines = dict["Prodaja davčnim zavezancem"];
      naciniPlacilaLines = dict["NAČINI PLAČILA"];
      prometPoOsebjuLines = dict["PROMET PO OSEBJU"];
      specifikacijaPopustovLines = dict["SPECIFIKACIJA POPUSTOV"];
      specifikacijaStevilaRacunovLines = dict["SPECIFIKACIJA ŠTEVILA RAČUNOV"];
      // The footer comes from the "Blagajno zaključil:" section and falls back to "Obračun
      // izdelal:" when that section has no lines.
      if(dict["Blagajno zaključil:"].Count == 0)
      {
        footerLines = dict["Obračun izdelal:"];
      }
      else
      {
        footerLines = dict["Blagajno zaključil:"];
      }
    }

    public Obracun()
    {
      headerLines = new List<string>();
      prodajaKoncnimKupcemLines = new List<string>();
      bonLines = new List<string>();
      prodajaDavcnimZavezancemLines = new List<string>();
      naciniPlacilaLines = new List<string>();
      prometPoOsebjuLines = new List<string>();
      specifikacijaPopustovLines = new List<string>();
      specifikacijaStevilaRacunovLines = new List<string>();
      footerLines = new List<string>();
    }
  }
}
