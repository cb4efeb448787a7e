using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.UserModel.Charts;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Privivan.Tests
{
  /// <summary>
  /// Builds the workbooks the tests read, with NPOI, in a fresh temporary folder.
  /// </summary>
  internal static class Mappen
  {
    public static string Ordner()
    {
      string ordner = Path.Combine(Path.GetTempPath(), "privivan-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(ordner);
      return ordner;
    }

    /// <summary>
    /// A text starting with "=" becomes a formula.
    /// </summary>
    public static void Setze(ISheet blatt, string zelle, object wert)
    {
      var referenz = new CellReference(zelle);
      IRow zeile = blatt.GetRow(referenz.Row) ?? blatt.CreateRow(referenz.Row);
      ICell feld = zeile.GetCell(referenz.Col) ?? zeile.CreateCell(referenz.Col);
      string text = wert as string;
      if (text != null && text.StartsWith("="))
      {
        feld.SetCellFormula(text.Substring(1));
      }
      else if (text != null)
      {
        feld.SetCellValue(text);
      }
      else
      {
        feld.SetCellValue(Convert.ToDouble(wert));
      }
    }

    public static void Speichere(IWorkbook mappe, string pfad)
    {
      using (var stream = File.Create(pfad))
      {
        mappe.Write(stream);
      }
    }

    /// <summary>
    /// Eingabe: B1 3 (name Breite), B2 4 (name Hoehe, scoped to Eingabe), B3 "Hauptstrasse" with a
    /// list validation, B4 empty with a decimal validation, B5 empty with a list validation, B6 empty;
    /// D1:E3 a text key table, D5:E7 a number key table. Rechnung: the formulas of FORMELN in B1..., D1 a function Coder does not know,
    /// D2 an IF inside a larger expression, D3 an OR with an empty argument. Versetzt: C3 2, D4 =C3*2
    /// (row 1 and column A empty).
    /// Diagramm: x in A2:A3, y in B2:B3, a scatter chart "Verlauf" with the series "Kurve", then a
    /// chart without a title.
    /// </summary>
    public static string Booster(string ordner)
    {
      var mappe = new XSSFWorkbook();
      ISheet eingabe = mappe.CreateSheet("Eingabe");
      string[] beschriftung = { "Breite", "Hoehe", "Typ", "Faktor", "Liste", "Leer" };
      for (int i = 0; i < beschriftung.Length; i++)
      {
        Setze(eingabe, "A" + (i + 1), beschriftung[i]);
      }
      Setze(eingabe, "B1", 3);
      Setze(eingabe, "B2", 4);
      Setze(eingabe, "B3", "Hauptstrasse");
      IDataValidationHelper hilfe = eingabe.GetDataValidationHelper();
      IDataValidationConstraint liste = hilfe.CreateExplicitListConstraint(new[] { "Autobahn", "Hauptstrasse" });
      eingabe.AddValidationData(hilfe.CreateValidation(liste, new CellRangeAddressList(2, 2, 1, 1)));
      eingabe.AddValidationData(hilfe.CreateValidation(liste, new CellRangeAddressList(4, 4, 1, 1)));
      IDataValidationConstraint dezimal = hilfe.CreateDecimalConstraint(OperatorType.BETWEEN, "0", "10");
      eingabe.AddValidationData(hilfe.CreateValidation(dezimal, new CellRangeAddressList(3, 3, 1, 1)));
      string[] schluessel = { "Autobahn", "Hauptstrasse", "Nebenstrasse" };
      for (int i = 0; i < 3; i++)
      {
        Setze(eingabe, "D" + (i + 1), schluessel[i]);
        Setze(eingabe, "E" + (i + 1), 0.5 * (1 << i));
        Setze(eingabe, "D" + (i + 5), 10 * (i + 1));
        Setze(eingabe, "E" + (i + 5), i + 1);
      }
      IName name = mappe.CreateName();
      name.NameName = "Breite";
      name.RefersToFormula = "Eingabe!$B$1";
      name = mappe.CreateName();
      name.NameName = "Hoehe";
      name.SheetIndex = 0;
      name.RefersToFormula = "Eingabe!$B$2";

      ISheet rechnung = mappe.CreateSheet("Rechnung");
      for (int i = 0; i < FORMELN.Length; i++)
      {
        Setze(rechnung, "A" + (i + 1), "Formel " + (i + 1));
        Setze(rechnung, "B" + (i + 1), FORMELN[i]);
      }
      Setze(rechnung, "D1", "=ABS(-2)");
      Setze(rechnung, "D2", "=Eingabe!B1/2*IF(Eingabe!B2>20,2,1)");
      Setze(rechnung, "D3", "=IF(OR(Eingabe!B1>1,,FALSE),1,0)");

      var diagramm = (XSSFSheet)mappe.CreateSheet("Diagramm");
      Setze(diagramm, "A1", "x");
      Setze(diagramm, "B1", "y");
      var zeichnung = (XSSFDrawing)diagramm.CreateDrawingPatriarch();
      var chart = (XSSFChart)zeichnung.CreateChart(zeichnung.CreateAnchor(0, 0, 0, 0, 3, 1, 10, 15));
      chart.SetTitle("Verlauf");
      IScatterChartData<double, double> daten = chart.ChartDataFactory.CreateScatterChartData<double, double>();
      daten.AddSeries(DataSources.FromNumericCellRange(diagramm, CellRangeAddress.ValueOf("A2:A3")),
                      DataSources.FromNumericCellRange(diagramm, CellRangeAddress.ValueOf("B2:B3"))).SetTitle("Kurve");
      chart.Plot(daten, chart.ChartAxisFactory.CreateValueAxis(AxisPosition.Bottom), chart.ChartAxisFactory.CreateValueAxis(AxisPosition.Left));
      zeichnung.CreateChart(zeichnung.CreateAnchor(0, 0, 0, 0, 3, 16, 10, 30));

      ISheet versetzt = mappe.CreateSheet("Versetzt");
      Setze(versetzt, "C3", 2);
      Setze(versetzt, "D4", "=C3*2");

      string pfad = Path.Combine(ordner, "Booster.xlsx");
      Speichere(mappe, pfad);
      return pfad;
    }

    /// <summary>
    /// An input workbook (.xls) laid out like the shipped engine sheet. Strassen: C3 the accident
    /// rate; rows 5-9 Laenge, DTV, Gefahrgutanteil, Bevoelkerungsdichte, Strassentyp for the columns
    /// C (1 km), D (3 km) and E, whose DTV is a text. Variante: column C only.
    /// </summary>
    public static string Eingabe(string ordner)
    {
      var mappe = new HSSFWorkbook();
      ISheet strassen = mappe.CreateSheet("Strassen");
      ISheet variante = mappe.CreateSheet("Variante");
      Setze(strassen, "A1", "Strassen");
      Setze(strassen, "A3", "Unfallrate");
      Setze(strassen, "B3", "1/Fzkm");
      Setze(strassen, "C3", 3e-7);
      Setze(variante, "C3", 3e-7);
      object[,] werte =
      {
        { "Länge", "km", 1, 3, 1, 2 },
        { "DTV", "Fz/Tag", 10000, 30000, "viel", 10000 },
        { "Gefahrgutanteil", "-", 0.01, 0.01, 0.01, 0.01 },
        { "Bevölkerungsdichte", "P/km2", 1000, 4000, 1000, 1000 },
        { "Strassentyp", "-", "Hauptstrasse", "Autobahn", "Hauptstrasse", "Nebenstrasse" },
      };
      for (int i = 0; i < 5; i++)
      {
        for (int spalte = 0; spalte < 5; spalte++)
        {
          Setze(strassen, (char)('A' + spalte) + "" + (i + 5), werte[i, spalte]);
        }
        Setze(variante, "C" + (i + 5), werte[i, 5]);
      }
      string pfad = Path.Combine(ordner, "Eingabe.xls");
      Speichere(mappe, pfad);
      return pfad;
    }

    /// <summary>
    /// Rechnung!B1, B2, ...: operators, names, percentages, booleans and the functions Coder knows.
    /// </summary>
    public static readonly string[] FORMELN =
    {
      "=Eingabe!B1+Eingabe!B2*2-1",
      "=Breite/Eingabe!B2",
      "=Eingabe!B1^2",
      "=IF(Eingabe!B1<2,10,IF(Eingabe!B2>2,1,0))",
      "=IF(Eingabe!B3=\"Hauptstrasse\",1,2)",
      "=50%*Eingabe!B1",
      "=PI()*2",
      "=LOG(100)+LOG(8,2)",
      "=ROUND(Eingabe!B1/7,2)",
      "=SUM(Eingabe!B1:B2,B1)",
      "=MAX(Eingabe!B1,Eingabe!B2,2)",
      "=MIN(Eingabe!B1,Eingabe!B2,2)",
      "=VLOOKUP(Eingabe!B3,Eingabe!D1:E3,2,FALSE)",
      "=VLOOKUP(25,Eingabe!D5:E7,2,TRUE)",
      "=IF(OR(Eingabe!B1>5,Eingabe!B2>3),1,0)",
      "=CONCATENATE(\"Typ: \",Eingabe!B3)",
      "=IF(FALSE,1,Eingabe!B1)",
      "=POWER(Eingabe!B2,Eingabe!B2-1)+LOG(100,Eingabe!B2*2.5)+ROUND(Eingabe!B1/7,Eingabe!B2-2)",
      "=IF(Eingabe!B1>=3,1,0)+IF(Eingabe!B2<=3,10,0)+IF(Eingabe!B3<>\"Autobahn\",100,0)+ROUND(Eingabe!B2*0.625,0)",
    };
  }
}
