/*
 * Checks the Workbook wrapper against a prepared test workbook from Mappen. It covers reading
 * sheets, values, texts, names, extents and cell properties, and the Open, Reopen, Close and
 * Dispose lifecycle. It also covers writing cells, ranges and chart series, saving a copy with
 * SaveAs and reading it back, and the shared ExcelApp instance. A Workbook must be opened before
 * any call, and SaveAs leaves the source file unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using NPOI.XSSF.UserModel;
using Privivan.ExcelBooster;
using Xunit;

namespace Privivan.Tests
{
  public class WorkbookTests
  {
    /// <summary>
    /// xUnit builds a new instance for every test, so each test fetches its own folder.
    /// </summary>
    private readonly string _ordner = Mappen.Ordner();

    private Workbook Oeffne(string pfad)
    {
      var wb = new Workbook();
      wb.Open(pfad);
      return wb;
    }

    [Fact]
    public void Liest_Blaetter_Werte_Texte_Namen_und_Ausdehnung()
    {
      using (Workbook wb = Oeffne(Mappen.Booster(_ordner)))
      {
        Assert.Equal(new[] { "Eingabe", "Rechnung", "Diagramm", "Versetzt" }, wb.Sheets);
        Assert.Equal(3.0, wb.Value(Field.Create("Eingabe", "B1")));
        // With a null sheet, the sheet is taken from the prefix of the address.
        Assert.Equal(10.0, wb.Value(Field.Create(null, "Rechnung!B1")));
        // An empty cell reads as null, not as zero or an empty string.
        Assert.Null(wb.Value(Field.Create("Eingabe", "B6")));
        Assert.Equal("Hauptstrasse", wb.GetText(Field.Create("Eingabe", "B3")));
        // GetText returns the result of a formula, not the formula itself.
        Assert.Equal("Typ: Hauptstrasse", wb.GetText(Field.Create("Rechnung", "B16")));

        int rows, columns;
        wb.GetDimension("Eingabe", out rows, out columns);
        Assert.Equal(7, rows);
        Assert.Equal(5, columns);

        // a name of the workbook is found from any sheet, a sheet's own name only from it
        Assert.Equal("=Eingabe!$B$1", wb.GetNameField("Rechnung", "Breite"));
        Assert.Equal("=Eingabe!$B$2", wb.GetNameField("Eingabe", "Hoehe"));
        // Hoehe belongs only to the sheet Eingabe, so it is not found from Rechnung.
        Assert.Null(wb.GetNameField("Rechnung", "Hoehe"));

        // An unknown sheet throws, and the message names the sheet in quotes.
        var ex = Assert.Throws<InvalidOperationException>(() => wb.Value(Field.Create("Fehlt", "A1")));
        Assert.Contains("'Fehlt'", ex.Message);
      }
    }

    [Fact]
    public void GetDimension_gibt_letzte_Zeile_und_Spalte_ab_A1()
    {
      using (Workbook wb = Oeffne(Mappen.Booster(_ordner)))
      {
        int rows, columns;
        wb.GetDimension("Versetzt", out rows, out columns);
        // The sheet's data does not start at A1, but rows and columns are still counted from A1 up
        // to the last one used.
        Assert.Equal(4, rows);
        Assert.Equal(4, columns);
      }
    }

    [Fact]
    public void LoadProperties_gibt_Formel_und_Typ_leere_Felder_nach_Gueltigkeitspruefung()
    {
      using (Workbook wb = Oeffne(Mappen.Booster(_ordner)))
      {
        var formel = Field.Create("Rechnung", "B1");
        wb.LoadProperties(formel);
        Assert.Equal("=Eingabe!B1+Eingabe!B2*2-1", formel.Formula);
        Assert.Equal(typeof(double), formel.FieldType);

        // A filled cell's type follows its value. An empty cell's type follows its data
        // validation: a list gives string, and a decimal rule or no rule gives double.
        var erwartet = new Dictionary<string, Type>
        {
          { "Eingabe!B1", typeof(double) },   // number
          { "Eingabe!B3", typeof(string) },   // text
          { "Rechnung!B16", typeof(string) }, // formula giving text
          { "Eingabe!B4", typeof(double) },   // empty, decimal validation
          { "Eingabe!B5", typeof(string) },   // empty, list validation
          { "Eingabe!B6", typeof(double) },   // empty, no validation
        };
        foreach (var paar in erwartet)
        {
          Field field = Field.Create(null, paar.Key);
          wb.LoadProperties(field);
          Assert.True(paar.Value == field.FieldType, paar.Key);
        }
        Field leer = Field.Create("Eingabe", "B6");
        wb.LoadProperties(leer);
        // An empty cell reports an empty formula, not null.
        Assert.Equal("", leer.Formula);
      }
    }

    [Fact]
    public void Close_Reopen_und_Dispose()
    {
      string pfad = Mappen.Booster(_ordner);
      Workbook wb = Oeffne(pfad);
      // Opening an already open workbook throws instead of replacing it.
      Assert.Throws<InvalidOperationException>(() => wb.Open(pfad));

      // Reopen reads the file as it now stands on disk
      XSSFWorkbook neu;
      // The file is read fully and the stream closed before Speichere writes to the same path.
      using (var stream = File.OpenRead(pfad))
      {
        neu = new XSSFWorkbook(stream);
      }
      Mappen.Setze(neu.GetSheet("Eingabe"), "B1", 9);
      Mappen.Speichere(neu, pfad);
      wb.Reopen();
      Assert.Equal(9.0, wb.Value(Field.Create("Eingabe", "B1")));

      wb.Close();
      // After Close, reads throw until Open is called again.
      Assert.Throws<InvalidOperationException>(() => wb.Value(Field.Create("Eingabe", "B1")));
      wb.Open(pfad);
      wb.Dispose();
      Assert.Throws<InvalidOperationException>(() => wb.GetText(Field.Create("Eingabe", "B1")));
    }

    [Fact]
    public void SetData_schreibt_Spalte_und_Zeilen_in_die_Kopie()
    {
      string pfad = Mappen.Booster(_ordner);
      string kopie = Path.Combine(_ordner, "Kopie.xlsx");
      using (Workbook wb = Oeffne(pfad))
      {
        wb.SetData(Field.Create("Eingabe", "G1"), Field.Create("Eingabe", "G2"), new List<double> { 1.5, 2.5 });
        var zeilen = new List<IList<object>>
        {
          new List<object> { "a", 1.0 },
          new List<object> { "b", null },
        };
        Range.Create(wb, "Eingabe", "H1:I2").SetData(zeilen);
        // formulas that read the new values are recalculated
        wb.SetData(Field.Create("Eingabe", "B1"), Field.Create("Eingabe", "B1"), new List<double> { 5 });
        wb.SaveAs(kopie);

        // Three cells G1:G3 but one value: a count mismatch throws.
        Assert.Throws<InvalidOperationException>(() =>
          wb.SetData(Field.Create("Eingabe", "G1"), Field.Create("Eingabe", "G3"), new List<double> { 1 }));
        Assert.Throws<InvalidOperationException>(() =>
          Range.Create(wb, "Eingabe", "H1:I1").SetData(new List<IList<object>> { new List<object> { "x" } }));
      }

      using (Workbook wb = Oeffne(kopie))
      {
        Assert.Equal(1.5, wb.Value(Field.Create("Eingabe", "G1")));
        Assert.Equal(2.5, wb.Value(Field.Create("Eingabe", "G2")));
        Assert.Equal("a", wb.Value(Field.Create("Eingabe", "H1")));
        Assert.Equal(1.0, wb.Value(Field.Create("Eingabe", "I1")));
        Assert.Equal("b", wb.Value(Field.Create("Eingabe", "H2")));
        // A null item leaves the cell empty.
        Assert.Null(wb.Value(Field.Create("Eingabe", "I2")));
        Assert.Equal(12.0, wb.Value(Field.Create("Rechnung", "B1")));
      }
      using (Workbook wb = Oeffne(pfad))
      {
        // The source file shows none of the writes, because only the copy was saved.
        Assert.Null(wb.Value(Field.Create("Eingabe", "G1")));
      }
    }

    [Fact]
    public void Serie_SetData_schreibt_Werte_und_zeigt_die_Serie_auf_die_neuen_Bereiche()
    {
      string kopie = Path.Combine(_ordner, "Diagramm.xlsx");
      using (Workbook wb = Oeffne(Mappen.Booster(_ordner)))
      {
        // A missing series, a different chart title or a sheet without that chart all give null.
        Assert.Null(wb.GetSerie("Diagramm", "Verlauf", "Fehlt"));
        Assert.Null(wb.GetSerie("Diagramm", "Anderer Titel", "Kurve"));
        Assert.Null(wb.GetSerie("Rechnung", "Verlauf", "Kurve"));

        // The title is given in lower case yet still found, so title matching ignores case here.
        Serie serie = wb.GetSerie("Diagramm", "verlauf", "Kurve");
        // X and Y must have the same length.
        Assert.Throws<InvalidOperationException>(() => serie.SetData(new[] { 1.0 }, new[] { 1.0, 2.0 }));
        serie.SetData(new[] { 1.0, 2.0, 3.0 }, new[] { 10.0, 20.0, 30.0 });
        wb.SaveAs(kopie);
      }

      using (Workbook wb = Oeffne(kopie))
      {
        // The three points fill rows 2 to 4 below the first row.
        Assert.Equal(3.0, wb.Value(Field.Create("Diagramm", "A4")));
        Assert.Equal(30.0, wb.Value(Field.Create("Diagramm", "B4")));
      }
      XSSFWorkbook mappe;
      using (var stream = File.OpenRead(kopie))
      {
        mappe = new XSSFWorkbook(stream);
      }
      // The copy is read again directly through NPOI to check the ranges stored in the chart
      // itself.
      var chart = ((XSSFSheet)mappe.GetSheet("Diagramm")).GetDrawingPatriarch().GetCharts()[0];
      var ser = chart.GetCTChart().plotArea.scatterChart[0].ser[0];
      Assert.Equal("Diagramm!A2:A4", ser.xVal.numRef.f);
      Assert.Equal("Diagramm!B2:B4", ser.yVal.numRef.f);
    }

    [Fact]
    public void ExcelApp_teilt_eine_Anwendung_bis_Dispose()
    {
      var appl = ExcelApp.Appl;
      Assert.Same(appl, ExcelApp.Appl);
#pragma warning disable 618
      // Warning 618 is silenced because ListSeparator is marked obsolete; it must match the
      // current culture's list separator.
      Assert.Equal(CultureInfo.CurrentCulture.TextInfo.ListSeparator, ExcelApp.ListSeparator);
#pragma warning restore 618

      // The shared instance is read from the private static field _default by reflection.
      // Disposing it makes the next Appl call create a new one.
      var standard = (ExcelApp)typeof(ExcelApp).GetField("_default", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
      standard.Dispose();
      Assert.NotSame(appl, ExcelApp.Appl);
    }
  }
}
