/*
 * Lays out a settlement report as fixed-width text. CreateFormattedObracun parses the raw lines
 * into an Obracun, then ProcessObracun appends everything to one StringBuilder: the header, the
 * three sales sections formatted by ProdajaProcessor, four summary sections wrapped in horizontal
 * rules, and the footer. Summary rows are aligned by splitting off their last term as a value and
 * fitting label and value into racunWidth characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace si.renvilio.next.api_dll.conversion.obracun
{
  internal class ObracunFormatter
  {
    /// <summary>
    /// The builder is created once per formatter and never cleared, so a second
    /// CreateFormattedObracun call returns both reports.
    /// </summary>
    private StringBuilder builder;
    private Obracun obracun;
    /// <summary>
    /// Line width in characters; the constructor always overwrites this initial 32.
    /// </summary>
    private int racunWidth = 32;

    public ObracunFormatter(int racunWidth)
    {
      builder = new StringBuilder();
      this.racunWidth = racunWidth;
    }

    public string CreateFormattedObracun(string[] lines)
    {
      ObracunParser parser = new ObracunParser();
      this.obracun = parser.ParseObracun(lines);
      ProcessObracun();
      return builder.ToString();
    }

    private void ProcessObracun()
    {
      this.obracun.headerLines.ForEach(x => {
        builder.AppendLine(x);
      });
      builder.AppendLine();
      builder.AppendLine();

      // A section is written only when it has lines, so an empty section leaves no heading and no
      // rules.
      if(this.obracun.prodajaKoncnimKupcemLines.Count > 0)
      {
        builder.AppendLine("Prodaja končnim kupcem");
        string formatted = new ProdajaProcessor(racunWidth).RearrangeToPrettyForm(this.obracun.prodajaKoncnimKupcemLines);
        builder.AppendLine(formatted);
      }

      if(this.obracun.bonLines.Count > 0)
      {
        builder.AppendLine("Bon");
        string formatted = new ProdajaProcessor(racunWidth).RearrangeToPrettyForm(this.obracun.bonLines);
        builder.AppendLine(formatted);
      }

      if(this.obracun.prodajaDavcnimZavezancemLines.Count > 0)
      {
        builder.AppendLine("Prodaja davčnim zavezancem");
        string formatted = new ProdajaProcessor(racunWidth).RearrangeToPrettyForm(this.obracun.prodajaDavcnimZavezancemLines);
        builder.AppendLine(formatted);
      }

      // Summary sections are written in this order: payment methods, number of invoices,
      // discounts, then staff turnover. Each one after the first is preceded by a blank line.
      if (this.obracun.naciniPlacilaLines.Count > 0)
      {
        this.obracun.naciniPlacilaLines = rowFormat2ForPrometPoOsebjuLines(this.obracun.naciniPlacilaLines);

        builder.AppendLine(Tools.hr(racunWidth));
        this.obracun.naciniPlacilaLines.ForEach(x => {
          builder.AppendLine(x);
        });
        builder.AppendLine(Tools.hr(racunWidth));
      }

      if(this.obracun.specifikacijaStevilaRacunovLines.Count > 0)
      {
        builder.AppendLine();
        
        this.obracun.specifikacijaStevilaRacunovLines = rowFormat2ForPrometPoOsebjuLines(this.obracun.specifikacijaStevilaRacunovLines);

        builder.AppendLine(Tools.hr(racunWidth));
        this.obracun.specifikacijaStevilaRacunovLines.ForEach(x => {
          builder.AppendLine(x);
        });
        builder.AppendLine(Tools.hr(racunWidth));
      }

      if(this.obracun.specifikacijaPopustovLines.Count > 0)
      {
        builder.AppendLine();
        
        this.obracun.specifikacijaPopustovLines = rowFormat2ForPrometPoOsebjuLines(this.obracun.specifikacijaPopustovLines);

        builder.AppendLine(Tools.hr(racunWidth));
        this.obracun.specifikacijaPopustovLines.ForEach(x => {
          builder.AppendLine(x);
        });
        builder.AppendLine(Tools.hr(racunWidth));
      }

      if(this.obracun.prometPoOsebjuLines.Count > 0)
      {
        builder.AppendLine();

        this.obracun.prometPoOsebjuLines = rowFormat2ForPrometPoOsebjuLines(this.obracun.prometPoOsebjuLines);

        builder.AppendLine(Tools.hr(racunWidth));
        this.obracun.prometPoOsebjuLines.ForEach(x => {
          builder.AppendLine(x);
        });
        builder.AppendLine(Tools.hr(racunWidth));
      }

      builder.AppendLine();
      this.obracun.footerLines.ForEach(x => {
        builder.AppendLine(x);
      });

    }

    private List<string> rowFormat2ForPrometPoOsebjuLines(List<string> lines)
    {
      List<string> newLines = new List<string>();
      // The first line is copied unchanged as the section title. Callers pass only non-empty
      // lists, since lines[0] would throw on an empty one.
      newLines.Add(lines[0]);
      
      newLines.AddRange(
        lines
          .Skip(1)
          .Select(x => Tools.removeRedundantWhitespace(x))
          .Select(x => x.Split(" "))
          .Select(x => Tools.concatenatePercentSignToPreviousOrNextTerm(x))
          .Select(x => {
            if(x.Length == 1)
            {
              return x[0];
            }

            // A row is aligned only when its last term contains a comma or parses as an integer.
            // For example, "Cash 123,45" fits "Cash" and "123,45" into racunWidth. Any other row
            // has its terms rejoined with single spaces.
            if(!x[x.Length-1].Contains(",") && !Int32.TryParse(x[x.Length-1], out int integer))
            {
              return string.Join(" ", x);
            }

            return Tools.FitTwoTermsToNChars(
              string.Join(" ",x.Take(x.Length-1).ToArray()),
              x[x.Length-1],
              racunWidth
            );
          })
          .ToList()
      );
      return newLines;
    }

    private List<string> rowFormat2(List<string> lines)
    {
      List<string> newLines = new List<string>();
      newLines.Add(lines[0]);
      
      newLines.AddRange(
        lines
          .Skip(1)
          .Select(x => Tools.removeRedundantWhitespace(x))
          .Select(x => x.Split(" "))
          .Select(x => Tools.concatenatePercentSignToPreviousOrNextTerm(x))
          .Select(x => 
            {
              // A row of exactly two terms is fitted as label and value. Any other row keeps only
              // its first term, paired with a single space.
              return x.Length == 2 ? 
                Tools.FitTwoTermsToNChars(x[0], x[1], racunWidth) :
                Tools.FitTwoTermsToNChars(x[0], " ", racunWidth)
              ;
            }
          )
          .ToList()
      );
      return newLines;
    }
  }
}
