using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace si.renvilio.next.api_dll.conversion.obracun
{
  /// <summary>
  /// Splits report lines into sections. Each section starts at the first line beginning with its
  /// title and ends where the next found section starts.
  /// </summary>
  internal class ObracunParser
  {
    private Regex regex_postavkeHeaderStart = new Regex(@"\b(Artikel).*\b(Kol).*\b(Vrednost)");
    private Regex regex_postavkeHeaderEnd = new Regex(@"\b(DDV).*\b(Davek).*\b(Vrednost)");

    public const string HEADER = "HEADER";
    public const string PRODAJA_KONCNIM_KUPCEM = "Prodaja končnim kupcem";
    public const string BON = "Bon";
    public const string PRODAJA_DAVCNIM_ZAVEZANCEM = "Prodaja davčnim zavezancem";
    public const string NACINI_PLACILA = "NAČINI PLAČILA";
    public const string PROMET_PO_OSEBJU = "PROMET PO OSEBJU";
    public const string SPECIFIKACIJA_STEVILA_RACUNOV = "SPECIFIKACIJA ŠTEVILA RAČUNOV";
    public const string SPECIFIKACIJA_POPUSTOV = "SPECIFIKACIJA POPUSTOV";
    public const string OBRACUN_IZDELAL = "Obračun izdelal:";
    public const string BLAGAJNO_ZAKLJUCIL = "Blagajno zaključil:"; 
    
    private Obracun obracun;
    public ObracunParser() {
        this.obracun = new Obracun();
    }

    public Obracun ParseObracun(string[] lines)
    {
      // List order decides ties: a line matching several titles is assigned to the earliest one
      // here. Both footer titles start out sharing footerLines.
      var section_defs = new List<KeyValuePair<string, List<string>>> {
        new KeyValuePair <string, List<string>> (PRODAJA_KONCNIM_KUPCEM, obracun.prodajaKoncnimKupcemLines),
        new KeyValuePair <string, List<string>> (BON, obracun.bonLines),
        new KeyValuePair <string, List<string>> (PRODAJA_DAVCNIM_ZAVEZANCEM, obracun.prodajaDavcnimZavezancemLines),
        new KeyValuePair <string, List<string>> (NACINI_PLACILA, obracun.naciniPlacilaLines),
        new KeyValuePair <string, List<string>> (PROMET_PO_OSEBJU, obracun.prometPoOsebjuLines),
        new KeyValuePair <string, List<string>> (SPECIFIKACIJA_STEVILA_RACUNOV, obracun.specifikacijaStevilaRacunovLines),
        new KeyValuePair <string, List<string>> (SPECIFIKACIJA_POPUSTOV, obracun.specifikacijaPopustovLines),
        new KeyValuePair <string, List<string>> (OBRACUN_IZDELAL, obracun.footerLines),
        new KeyValuePair <string, List<string>> (BLAGAJNO_ZAKLJUCIL, obracun.footerLines),
      };

      string[] section_defarray = section_defs.Select(x => x.Key).ToArray();
      var section_dict = section_defs.ToDictionary(x => x.Key, x => x.Value);
      List<Tuple<int, string>> section_starts = lines
        .Select((line, i) => {
            string sectionName = section_defarray
              .Where((def, defi) => line.TrimStart(' ').TrimStart('\t').StartsWith(def))
              .FirstOrDefault();
            return sectionName != null ? 
                new Tuple<int, string>(i, sectionName) :
                new Tuple<int, string>(i, "")
              ;
          }
        )
        .Where(x => x.Item2 != "")
        .GroupBy(x => x.Item2).Select(x => x.First()) // a section starts at the first line that names it
        .ToList();
      // Ordering by line index makes each section's end equal to the next section's start.
      section_starts.Sort((x, y) => 
        {
          return x.Item1.CompareTo(y.Item1);
        }
      );
      List<Tuple<int, int, string>> named_section_indices = section_starts
        .Select((x, i) => new Tuple<int, int, string>(i, x.Item1, x.Item2))
        .ToList();
      var section_indices_by_name = named_section_indices.ToDictionary(x => x.Item3, x => x.Item1);
      for(int i = 0; i < section_defarray.Length; i++)
      {
        if(section_indices_by_name.ContainsKey(section_defarray[i]))
        {
          int section_index = section_indices_by_name[section_defarray[i]];
          if(section_index == named_section_indices.Count-1)
          { 
            // Lines before the earliest section become HEADER. HEADER is set only when at least
            // one title is found.
            if(section_index == 0) section_dict[HEADER] = lines.Take(named_section_indices[section_index].Item2).ToList();
            // The last section found runs to the end of the input.
            section_dict[section_defarray[i]] = lines.Skip(named_section_indices[section_index].Item2).Take(lines.Length - named_section_indices[section_index].Item2).ToList();
          }
          else 
          {
            if(section_index == 0)
            {
              section_dict[HEADER] = lines.Take(named_section_indices[section_index].Item2).ToList();
              section_dict[section_defarray[i]] = lines.Skip(named_section_indices[section_index].Item2).Take(named_section_indices[section_index+1].Item2 - named_section_indices[section_index].Item2).ToList();
            }
            else
            {
              section_dict[section_defarray[i]] = lines.Skip(named_section_indices[section_index].Item2).Take(named_section_indices[section_index+1].Item2 - named_section_indices[section_index].Item2).ToList(); 
            }
          }
        }
      }
      // Titles never found keep the lists created by this parser's Obracun.
      return new Obracun(section_dict);
    }
  }
}
