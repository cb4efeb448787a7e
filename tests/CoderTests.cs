/*
 * Tests the Coder, which turns a workbook's formulas into C# source for a BoostedBase subclass and
 * compiles it into a type. The constructor opens the Booster test workbook. It lists three input
 * cells on sheet Eingabe and one output cell per FORMELN entry in column B of sheet Rechnung.
 * CreateCode is checked by searching its source for fragments. Create is checked by running the
 * compiled calculator and comparing its results with the values stored in the workbook.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Privivan.ExcelBooster;
using Xunit;

namespace Privivan.Tests
{
  public class CoderTests
  {
    /// <summary>
    /// xUnit builds a fresh instance for each test, so every test opens the workbook and builds the
    /// field lists anew.
    /// </summary>
    private readonly Workbook _wb = new Workbook();
    private readonly List<Field> _eingaben = new List<Field>();
    private readonly List<Field> _ausgaben = new List<Field>();

    public CoderTests()
    {
      _wb.Open(Mappen.Booster(Mappen.Ordner()));
      foreach (string zelle in new[] { "B1", "B2", "B3" })
      {
        _eingaben.Add(Field.Create("Eingabe", zelle));
      }
      // Covers rows 1 to FORMELN.Length in column B. Result positions used below (0, 3, 12, 15)
      // index this list, so they are B1, B4, B13 and B16.
      for (int i = 1; i <= Mappen.FORMELN.Length; i++)
      {
        _ausgaben.Add(Field.Create("Rechnung", "B" + i));
      }
    }

    [Fact]
    public void CreateCode_uebersetzt_Operatoren_Namen_und_Funktionen()
    {
      // Rechner becomes the generated class name. The input cells Eingabe!B1 to B3 appear in the
      // code as Ws1_B1 to Ws1_B3.
      string code = new Coder().CreateCode("Test", "Rechner", _wb, _eingaben, _ausgaben);

      Assert.Contains("public partial class Rechner : Privivan.ExcelBooster.BoostedBase", code);
      // Setter parameter types follow the cell contents: B1 holds a number and B3 holds text.
      Assert.Contains("public void SetWs1_B1(System.Double value)", code);
      Assert.Contains("public void SetWs1_B3(System.String value)", code);
      // The generated argument-count check names the number of inputs, here 3.
      Assert.Contains("Expected 3 values", code);
      // Each fragment must appear in the output exactly as written, so any change to spacing,
      // casts or method names in Coder's output breaks this list.
      string[] teile =
      {
        "Ws1_B1()+Ws1_B2()*2-1",            // cells of another sheet
        "(Ws1_B1())/(double)Ws1_B2()",       // named range, division in double
        "Math.Pow(Ws1_B1(),2)",
        "ExcelEquals(Ws1_B3(), \"Hauptstrasse\")",
        "0.5*Ws1_B1()",                      // percentage
        "Math.PI*2",
        "Math.Log10(100)",
        "Math.Log(8,",
        "Math.Round(Ws1_B1()/(double)7,",
        "Summe(",
        "Max(",
        "Min(",
        "Range(\"Eingabe\", \"D1:E3\")",
        "Oder(",
        "Verketten(",
        "\"Typ: \".ToString()",
        "false?",
      };
      foreach (string teil in teile)
      {
        // Passing teil as the message names the missing fragment when the assertion fails.
        Assert.True(code.Contains(teil), teil);
      }
    }

    [Fact]
    public void Unbekannte_Funktion_nennt_das_Feld()
    {
      // A null input list is accepted. Rechnung!D1 uses ABS, which Coder does not translate, and
      // the outer exception names the cell in quoted-sheet form while the inner one names the
      // function.
      var ex = Assert.Throws<InvalidOperationException>(() =>
        new Coder().CreateCode("Test", "Rechner", _wb, null, new[] { Field.Create("Rechnung", "D1") }));
      Assert.Contains("'Rechnung'!D1", ex.Message);
      Assert.Contains("Unhandled function ABS", ex.InnerException.Message);

      // an empty argument gives code that does not compile, and the compiler says why
      ex = Assert.Throws<InvalidOperationException>(() => Rechner("Rechnung!D3"));
      Assert.Contains("Line number", ex.Message);
    }

    /// <summary>
    /// Compiles a calculator with no inputs for the given outputs and returns an instance of it.
    /// Each output text must carry its own sheet, because Field.Create gets no default sheet.
    /// </summary>
    private BoostedBase Rechner(params string[] ausgaben)
    {
      var felder = new List<Field>();
      foreach (string ausgabe in ausgaben)
      {
        felder.Add(Field.Create(null, ausgabe));
      }
      // Create returns the compiled type, and Activator builds it through its parameterless
      // constructor.
      return (BoostedBase)Activator.CreateInstance(new Coder().Create(_wb, null, felder));
    }

    /// <summary>
    /// B2 = 4 is not above 20, so IF gives 1 and the result is 3/2*1 = 1.5.
    /// </summary>
    [Fact]
    public void WENN_in_einem_groesseren_Ausdruck_gilt_als_Ganzes()
    {
      // =Eingabe!B1/2*IF(Eingabe!B2>20,2,1) with B1 3 and B2 4
      Assert.Equal(1.5, Rechner("Rechnung!D2").Run()[0]);
    }

    [Fact]
    public void Blatt_ohne_Zeile_1_und_Spalte_A_wird_ab_A1_abgebildet()
    {
      // The indexer returns a value without a prior Run. Sheet Versetzt begins below row 1 and
      // right of column A, yet D4 keeps its own address.
      Assert.Equal(4.0, Rechner("Versetzt!D4")["Versetzt!D4"]);
    }

    [Fact]
    public void Rechner_rechnet_wie_die_Mappe()
    {
      // the formulas' numbers are read and written the same under a decimal comma
      CultureInfo kultur = CultureInfo.CurrentCulture;
      // The finally block below restores the culture, so a failing Create cannot leave the thread
      // in de-DE for later tests.
      CultureInfo.CurrentCulture = new CultureInfo("de-DE");
      Type typ;
      try
      {
        typ = new Coder().Create(_wb, _eingaben, _ausgaben);
      }
      finally
      {
        CultureInfo.CurrentCulture = kultur;
      }
      var rechner = (BoostedBase)Activator.CreateInstance(typ);

      // Inputs are given in the order of _eingaben (B1 3, B2 4, B3 text), and results come back in
      // the order of _ausgaben.
      IList<object> resultat = rechner.Run(3.0, 4.0, "Hauptstrasse");
      for (int i = 0; i < _ausgaben.Count; i++)
      {
        object excel = _wb.Value(_ausgaben[i]);
        // Text results must match exactly, while numbers may differ from the workbook's by less
        // than 1e-12.
        if (excel is string)
        {
          Assert.Equal(excel, resultat[i]);
        }
        else
        {
          Assert.True(Math.Abs((double)excel - (double)resultat[i]) < 1e-12, _ausgaben[i] + ": " + excel + " <> " + resultat[i]);
        }
      }

      // With B1 set to 1, Rechnung!B1 gives 4, and B16 joins "Typ: " with the text input.
      resultat = rechner.Run(1.0, 2.0, "Autobahn");
      Assert.Equal(4.0, resultat[0]);
      Assert.Equal(10.0, resultat[3]);
      Assert.Equal(0.5, resultat[12]);
      Assert.Equal("Typ: Autobahn", resultat[15]);

      // indexers: setting an input drops the calculated values
      Assert.Equal(4.0, rechner["Rechnung!B1"]);
      // The three-argument indexer takes the sheet, column and row. Raising Eingabe!B1 from 1 to 2
      // moves Rechnung!B1 from 4 to 5, which shows the cached result was recomputed.
      rechner["Eingabe", "B", 1] = 2.0;
      Assert.Equal(5.0, rechner["Rechnung", "B", 1]);
      // Output cells cannot be written through the indexer.
      Assert.Throws<InvalidOperationException>(() => rechner["Rechnung!B1"] = 1.0);

      // InitValues sets the inputs without calculating, and the following Run() without arguments
      // uses them.
      rechner.InitValues(5.0, 4.0, "Nebenstrasse");
      Assert.Equal(2.0, rechner.Run()[12]);

      // without inputs the workbook's own values count
      rechner.Clear(true);
      Assert.Equal(10.0, rechner.Run()[0]);

      // Run rejects a wrong argument count. A value of the wrong type produces an
      // ArgumentException that names the cell and the value.
      var anzahl = Assert.Throws<InvalidOperationException>(() => rechner.Run(1.0, 2.0));
      Assert.Contains("Expected 3 values, got 2", anzahl.Message);
      var wert = Assert.Throws<ArgumentException>(() => rechner.Run("x", 2.0, "Autobahn"));
      Assert.Contains("Eingabe!B1: x", wert.Message);
    }
  }
}
