/*
 * Drives the WdgScreening main window end to end. Some tests go through Program.Main, with a timer
 * that inspects the window from its message loop; others show a new window directly and click its
 * buttons. Private controls are reached by reflection on their field names. Dialoge stands in for
 * the dialogs: paths queued in Pfade answer the file choosers, answers queued in Knoepfe pick
 * message box buttons, and Meldungen records each message as text separated by '|'. The last tests
 * open the written result file through Workbook and through NPOI to check the values and the chart
 * series.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NPOI.XSSF.UserModel;
using Privivan.ExcelBooster;
using Privivan.Risiko.ScreeningStrassen.UI;
using Xunit;

namespace Privivan.Tests
{
  /// <summary>
  /// The main window with the configuration, engine and result template shipped beside the program.
  /// </summary>
  public class ProgrammTests
  {
    private readonly string _ordner = Mappen.Ordner();

    /// <summary>
    /// Reads a private instance field of WdgScreening by name. If a control is renamed, GetField
    /// returns null and this call throws NullReferenceException.
    /// </summary>
    private static T Steuerelement<T>(Form fenster, string name)
    {
      return (T)typeof(WdgScreening).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fenster);
    }

    /// <summary>
    /// Runs Program.Main; schritt is called from the message loop with the open main window until it
    /// returns true, then the window is closed.
    /// </summary>
    private static void Starte(Func<WdgScreening, bool> schritt)
    {
      // Program is not public, so it is found by its full name, and its handler and Main are
      // called by reflection.
      Type program = typeof(WdgScreening).Assembly.GetType("Privivan.Risiko.ScreeningStrassen.UI.Program");
      MethodInfo behandlung = program.GetMethod("Application_ThreadException", BindingFlags.Static | BindingFlags.NonPublic);
      // each Main subscribes it once more
      Application.ThreadException -= (ThreadExceptionEventHandler)Delegate.CreateDelegate(typeof(ThreadExceptionEventHandler), behandlung);
      // A Windows Forms timer ticks on the UI thread inside Main's message loop, so schritt may
      // touch the window directly. Every 200 ms it looks at the first open form.
      var ablauf = new System.Windows.Forms.Timer();
      ablauf.Interval = 200;
      ablauf.Tick += (sender, e) =>
      {
        // Until the main window is open, or while the first open form is of another type, the tick
        // does nothing.
        WdgScreening fenster = Application.OpenForms.Count > 0 ? Application.OpenForms[0] as WdgScreening : null;
        if (fenster != null && schritt(fenster))
        {
          ablauf.Stop();
          // Closing the window is what lets Main return. Until schritt returns true, the Invoke
          // below blocks.
          fenster.Close();
        }
      };
      ablauf.Start();
      program.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
      ablauf.Dispose();
    }

    /// <summary>
    /// Shows a window without going through Main. DoEvents lets its Load handler and first layout
    /// run before the test reads the controls.
    /// </summary>
    private WdgScreening Zeige()
    {
      var fenster = new WdgScreening();
      fenster.Show();
      Application.DoEvents();
      return fenster;
    }

    /// <summary>
    /// The path is queued before the click because the click handler asks for it straight away.
    /// </summary>
    private static void Waehle(Form fenster, Dialoge dialoge, string knopf, string pfad)
    {
      dialoge.Pfade.Enqueue(pfad);
      Steuerelement<Button>(fenster, knopf).PerformClick();
    }

    /// <summary>
    /// Selects the grid columns whose headers are listed. Called with no names, it deselects all
    /// columns.
    /// </summary>
    private static void Selektiere(Form fenster, params string[] spalten)
    {
      DataGridView grid = Steuerelement<DataGridView>(fenster, "dgvElemente");
      grid.ClearSelection();
      foreach (DataGridViewColumn spalte in grid.Columns)
      {
        spalte.Selected = Array.IndexOf(spalten, spalte.HeaderText) >= 0;
      }
    }

    private static object[] Liste(ComboBox.ObjectCollection items)
    {
      var result = new object[items.Count];
      items.CopyTo(result, 0);
      return result;
    }

    /// <summary>
    /// The back colour of the first row's cell in the named column. The assertions below expect
    /// LightGreen for a calculated column and LightPink for an invalid one.
    /// </summary>
    private static Color Farbe(Form fenster, string spalte)
    {
      DataGridView grid = Steuerelement<DataGridView>(fenster, "dgvElemente");
      foreach (DataGridViewColumn column in grid.Columns)
      {
        if (column.HeaderText == spalte)
        {
          return grid.Rows[0].Cells[column.Index].Style.BackColor;
        }
      }
      throw new ArgumentException(spalte);
    }

    [Fact]
    public void Start_zeigt_das_Hauptfenster_deutsch_mit_Bildern_und_Elementen()
    {
      var texte = new List<string>();
      Image bild = null;
      var elemente = new List<string>();
      // Returns true on the first tick, so the window is read once and then closed.
      Starte(fenster =>
      {
        texte.Add(fenster.Text);
        foreach (string name in new[] { "lblEingabe", "lblWorksheet", "lblAusgabe", "btnCreate", "tpgElemente" })
        {
          texte.Add(Steuerelement<Control>(fenster, name).Text);
        }
        bild = Steuerelement<Button>(fenster, "btnEingabe").Image;
        foreach (DataGridViewRow zeile in Steuerelement<DataGridView>(fenster, "dgvElemente").Rows)
        {
          elemente.Add(zeile.Cells[0].Value + " " + zeile.Cells[1].Value + " " + zeile.Cells[2].Value + " " + zeile.Cells[3].Value);
        }
        return true;
      });

      Assert.Equal(new[] { "HA-Rechner", "Eingabedatei", "Tabellenblatt", "Ausgabedatei", "Berechnen", "Elemente" }, texte);
      Assert.Equal(new Size(16, 16), bild.Size);
      Assert.Equal(new[]
      {
        "5 Engine!C5 Länge km", "6 Engine!C6 DTV Fz/Tag", "7 Engine!C7 Gefahrgutanteil -",
        "8 Engine!C8 Bevölkerungsdichte P/km2", "9 Engine!C9 Strassentyp -",
      }, elemente);
      // Main configures log4net for the program assembly's repository.
      Assert.True(log4net.LogManager.GetRepository(typeof(WdgScreening).Assembly).Configured);
    }

    [Fact]
    public void Eingabedatei_fuellt_Tabellenblaetter_und_Elemente()
    {
      WdgScreening fenster = Zeige();
      using (var dialoge = new Dialoge())
      {
        // Disposing dialoge right after the choice is fine, because the grid is already filled by
        // then.
        Waehle(fenster, dialoge, "btnEingabe", Mappen.Eingabe(_ordner));
      }
      ComboBox blaetter = Steuerelement<ComboBox>(fenster, "lstWorksheet");
      DataGridView grid = Steuerelement<DataGridView>(fenster, "dgvElemente");
      Assert.Equal(new object[] { "Strassen", "Variante" }, Liste(blaetter.Items));
      Assert.Equal("Strassen", blaetter.SelectedItem);
      // The first four grid columns hold the row, engine cell, description and unit, followed by
      // one column per data column of the sheet: five on Strassen and three on Variante. So
      // Cells[4 + 3] is data column D.
      Assert.Equal(4 + 5, grid.Columns.Count);
      Assert.Equal("3", grid.Rows[0].Cells[4 + 3].Value);
      Assert.Equal("viel", grid.Rows[1].Cells[4 + 4].Value);
      // column C fits its longest value, not only its header
      Assert.Equal("Hauptstrasse", grid.Rows[4].Cells[4 + 2].Value);
      Assert.True(grid.Columns[4 + 2].Width > TextRenderer.MeasureText("Hauptstrasse", grid.Font).Width);

      // Choosing another sheet rebuilds the data columns.
      blaetter.SelectedItem = "Variante";
      Assert.Equal(4 + 3, grid.Columns.Count);
      Assert.Equal("2", grid.Rows[0].Cells[4 + 2].Value);
      fenster.Close();
    }

    [Fact]
    public void Ausgabedatei_waehlen()
    {
      WdgScreening fenster = Zeige();
      string pfad = Path.Combine(_ordner, "Resultat.xls");
      using (var dialoge = new Dialoge())
      {
        Waehle(fenster, dialoge, "btnAusgabe", pfad);
      }
      Assert.Equal(pfad, Steuerelement<TextBox>(fenster, "txtAusgabe").Text);
      fenster.Close();
    }

    [Fact]
    public void Berechnen_meldet_fehlende_Angaben_und_ungueltige_Kolonnen()
    {
      WdgScreening fenster = Zeige();
      TextBox eingabe = Steuerelement<TextBox>(fenster, "txtEingabe");
      TextBox ausgabe = Steuerelement<TextBox>(fenster, "txtAusgabe");
      Button berechnen = Steuerelement<Button>(fenster, "btnCreate");
      string resultat = Path.Combine(_ordner, "Resultat.xls");
      using (var dialoge = new Dialoge())
      {
        // The clicks walk through the checks in order: no input file, a missing input file, no
        // output file, no column selected, only the invalid column E, and finally C and E answered
        // with Cancel. Each click produces one message, six in all. Cancel stops the writing, even
        // though C is already marked valid.
        berechnen.PerformClick();
        eingabe.Text = Path.Combine(_ordner, "fehlt.xls");
        berechnen.PerformClick();
        Waehle(fenster, dialoge, "btnEingabe", Mappen.Eingabe(_ordner));
        Selektiere(fenster, "C");
        berechnen.PerformClick();
        ausgabe.Text = resultat;
        Selektiere(fenster);
        berechnen.PerformClick();
        Selektiere(fenster, "E");
        berechnen.PerformClick();
        Assert.Equal(Color.LightPink, Farbe(fenster, "E"));
        Selektiere(fenster, "C", "E");
        dialoge.Knoepfe.Enqueue("Cancel");
        berechnen.PerformClick();
        Assert.Equal(Color.LightGreen, Farbe(fenster, "C"));

        // Only the title and the first text are compared, because each message is cut before its
        // second '|'.
        Assert.Equal(new[]
        {
          "Fehlende Daten|Bitte geben Sie eine Eingabedatei an.",
          "Fehlende Daten|Die Eingabedatei existiert nicht.",
          "Fehlende Daten|Bitte geben Sie eine Ausgabedatei an.",
          "Kolonnen nicht selektiert|Bitte selektieren Sie die Kolonnen, die berechnet werden sollen.",
        }, dialoge.Meldungen.GetRange(0, 4).ConvertAll(m => m.Substring(0, m.IndexOf('|', m.IndexOf('|') + 1))));
        Assert.StartsWith("Nur ungültige Kolonnen|Ungültige Kolonnen gefunden:" + Environment.NewLine + "Kolonne E: ", dialoge.Meldungen[4]);
        Assert.StartsWith("Ungültige Kolonnen|Ungültige Kolonnen gefunden:", dialoge.Meldungen[5]);
        Assert.Equal(6, dialoge.Meldungen.Count);
      }
      // No click got as far as writing, so the result file does not exist.
      Assert.False(File.Exists(resultat));
      fenster.Close();
    }

    [Fact]
    public void Berechnen_schreibt_Eingaben_Treppenkurven_und_Diagramm()
    {
      WdgScreening fenster = Zeige();
      string resultat = Path.Combine(_ordner, "Resultat.xls");
      using (var dialoge = new Dialoge())
      {
        Waehle(fenster, dialoge, "btnEingabe", Mappen.Eingabe(_ordner));
        Waehle(fenster, dialoge, "btnAusgabe", resultat);
        Selektiere(fenster, "C", "D", "E");
        // OK answers the invalid-column question, so the valid columns C and D are still written.
        dialoge.Knoepfe.Enqueue("OK");
        Steuerelement<Button>(fenster, "btnCreate").PerformClick();
        Assert.Single(dialoge.Meldungen);
        // The value viel in column E for Engine!C6 is rejected, and that is the only message.
        Assert.Contains("Kolonne E: Invalid value for Engine!C6: viel", dialoge.Meldungen[0]);
      }
      Assert.Equal(Color.LightGreen, Farbe(fenster, "D"));
      Assert.Equal(Color.LightPink, Farbe(fenster, "E"));
      fenster.Close();

      // The result sheet holds each input's description and unit. The parameter row has a single
      // value, and element rows have one value per valid column (C, D) with E left empty.
      using (var wb = new Workbook())
      {
        wb.Open(resultat);
        Func<string, object> wert = zelle => wb.Value(Field.Create("Resultat", zelle));
        Assert.Equal(new object[] { "Unfallrate", "1/Fzkm", 3e-7, null }, new[] { wert("A3"), wert("B3"), wert("C3"), wert("D3") });
        Assert.Equal(new object[] { "Länge", "km", 1.0, 3.0, null }, new[] { wert("A5"), wert("B5"), wert("C5"), wert("D5"), wert("E5") });
        Assert.Equal(new object[] { "Hauptstrasse", "Autobahn" }, new[] { wert("C9"), wert("D9") });

        // Excel's values of the W/A pairs, weighted by length (1 km and 3 km), as step curves
        var erwartet = new Dictionary<string, double[]>
        {
          { "F", new[] { 3.695625e-06, 3.695625e-06, 4.0925625e-05, 4.0925625e-05, 4.3663125e-05 } },
          { "G", new[] { 0.8, 0.2, 0.2, 0.05, 0.05 } },
          { "I", new[] { 8.92425e-06, 8.92425e-06, 9.198e-06 } },
          { "J", new[] { 1, 0.5, 0.5 } },
          { "L", new[] { 8.92425e-06, 8.92425e-06, 1.2619875e-05, 1.2619875e-05, 1.2893625e-05, 1.2893625e-05, 5.0123625e-05, 5.0123625e-05, 5.2861125e-05 } },
          { "M", new[] { 1, 0.8, 0.8, 0.5, 0.5, 0.2, 0.2, 0.05, 0.05 } },
        };
        // Each curve starts in row 21 and must be followed by an empty cell, so a curve that is
        // too long also fails.
        foreach (var spalte in erwartet)
        {
          for (int i = 0; i < spalte.Value.Length; i++)
          {
            double ist = (double)wert(spalte.Key + (21 + i));
            // The tolerance is relative: 1e-12 of the expected value.
            Assert.True(Math.Abs(ist - spalte.Value[i]) <= 1e-12 * spalte.Value[i], spalte.Key + (21 + i) + ": " + ist);
          }
          Assert.Null(wert(spalte.Key + (21 + spalte.Value.Length)));
        }
      }

      // NPOI reads the chart. The stream is closed once the workbook has been loaded.
      XSSFWorkbook mappe;
      using (var stream = File.OpenRead(resultat))
      {
        mappe = new XSSFWorkbook(stream);
      }
      var serien = new List<string>();
      // Reads each series of the first chart's first scatter chart as name, x range and y range.
      // Every range spans exactly its curve's rows, for example F21:F25 for Benzin's five points.
      foreach (var ser in ((XSSFSheet)mappe.GetSheet("Resultat")).GetDrawingPatriarch().GetCharts()[0].GetCTChart().plotArea.scatterChart[0].ser)
      {
        serien.Add(ser.tx.v + " " + ser.xVal.numRef.f + " " + ser.yVal.numRef.f);
      }
      Assert.Equal(new[]
      {
        "Benzin Resultat!F21:F25 Resultat!G21:G25",
        "Chlor Resultat!I21:I23 Resultat!J21:J23",
        "Total Resultat!L21:L29 Resultat!M21:M29",
      }, serien);
    }

    [Fact]
    public void Fehler_im_Fenster_zeigt_den_Fehlerdialog()
    {
      // a configuration in the working folder comes first; this one lacks its Engine
      File.WriteAllText(Path.Combine(_ordner, "ScreeningStrassen.xml"), "<Config />");
      string arbeitsordner = Environment.CurrentDirectory;
      // Changes the working folder of the whole process, which the finally block below restores.
      Environment.CurrentDirectory = _ordner;
      try
      {
        using (var dialoge = new Dialoge())
        {
          // Load must end before the window closes
          int danach = 0;
          // Once the first message has appeared, the window closes only on the fourth tick after
          // it, leaving Load 600 to 800 ms to finish.
          Starte(fenster => dialoge.Meldungen.Count > 0 && ++danach > 3);
          Assert.Single(dialoge.Meldungen);
          // The error dialog's title is Fehler.
          Assert.StartsWith("Fehler|", dialoge.Meldungen[0]);
        }
      }
      finally
      {
        Environment.CurrentDirectory = arbeitsordner;
      }
    }
  }
}
