/*
 * Checks BoostedBase's worksheet functions against a small fixed sheet. The nested subclass builds
 * sheet T from getter delegates, and each test reads ranges or values through the instance _t. The
 * approximate SVerweis cases depend on column A being sorted ascending, because they expect the
 * last row whose key does not exceed the sought value.
 */
using System;
using System.Collections.Generic;
using Privivan.ExcelBooster;
using Xunit;

namespace Privivan.Tests
{
  public class BoostedBaseTests
  {
    /// <summary>
    /// Sheet T: A numbers 10, 20, 30; B and D 1, 2, 3; C the texts Autobahn, Hauptstrasse, Nebenstrasse.
    /// </summary>
    private class Tabelle : BoostedBase
    {
      /// <summary>
      /// Builds the sheets that Range looks up by name. U is a one-cell sheet whose only use is to
      /// give Range two fields on different sheets.
      /// </summary>
      protected override Dictionary<string, Matrix> CreateWorksheets()
      {
        // Three rows and four columns, A to D, as RowCount and ColumnCount report in
        // ReferenzTests.
        var blatt = new Matrix(3, 4);
        string[] texte = { "Autobahn", "Hauptstrasse", "Nebenstrasse" };
        for (int zeile = 1; zeile <= 3; zeile++)
        {
          // Copies the loop variable so that each lambda captures its own row. A C# for-loop
          // variable is shared, so capturing zeile directly would make every getter see 4 after
          // the loop, and texte[3] would throw.
          int z = zeile;
          // Column A holds 10, 20, 30 in ascending order, which the sorted lookups below rely on.
          blatt.SetGetDoubleMethod("A", z, () => 10 * z);
          blatt.SetGetDoubleMethod("B", z, () => z);
          blatt.SetGetStringMethod("C", z, () => texte[z - 1]);
          blatt.SetGetDoubleMethod("D", z, () => z);
        }
        var result = new Dictionary<string, Matrix>();
        result.Add("T", blatt);
        result.Add("U", new Matrix(1, 1));
        return result;
      }

      /// <summary>
      /// The abstract members are empty stubs because these tests call only inherited functions.
      /// Run is never called here.
      /// </summary>
      public override void Clear(bool includeInitFields)
      {
      }

      public override void InitValueList(IList<object> values)
      {
      }

      public override IList<object> Run()
      {
        return null;
      }
    }

    /// <summary>
    /// xUnit creates a new test class object for each fact, so every test gets a fresh Tabelle.
    /// </summary>
    private readonly Tabelle _t = new Tabelle();

    [Fact]
    public void SVerweis_mit_Zahl_genau_und_sortiert()
    {
      // With A1:B3, column A is the key and index 2 returns column B.
      Matrix bereich = _t.Range("T", "A1:B3");
      Assert.Equal(2.0, _t.SVerweis(20.0, bereich, 2, false));
      // Approximate match: 25 lies between 20 and 30, so the row with 20 is taken and B gives 2.
      // Below, 99 takes the last row (3), and 5, which is under the first key, still gives row 1.
      Assert.Equal(2.0, _t.SVerweis(25.0, bereich, 2, true));
      Assert.Equal(3.0, _t.SVerweis(99.0, bereich, 2, true));
      Assert.Equal(1.0, _t.SVerweis(5.0, bereich, 2, true));
      // An exact match with no equal key throws instead of returning a value.
      Assert.Throws<InvalidOperationException>(() => _t.SVerweis(25.0, bereich, 2, false));
    }

    [Fact]
    public void SVerweis_mit_Text_genau_vor_Gross_Kleinschreibung()
    {
      Matrix bereich = _t.Range("T", "C1:D3");
      Assert.Equal(3.0, _t.SVerweis("Nebenstrasse", bereich, 2, false));
      // Passing true with a text key still finds HAUPTSTRASSE in row 2, so the comparison ignores
      // case here.
      Assert.Equal(2.0, _t.SVerweis("HAUPTSTRASSE", bereich, 2, true));
      Assert.Throws<InvalidOperationException>(() => _t.SVerweis("Feldweg", bereich, 2, false));
      // Two fields on different sheets, T and U, cannot form a range.
      Assert.Throws<InvalidOperationException>(() => _t.Range(Field.Create("T", "A1"), Field.Create("U", "A1")));
    }

    [Fact]
    public void Summe_Max_Min_Oder_Verketten()
    {
      Assert.Equal(6.0, _t.Summe(1, 2, 3));
      // Summe of nothing is 0, while Max of nothing throws IndexOutOfRangeException, so Max must
      // never get an empty list.
      Assert.Equal(0.0, _t.Summe());
      Assert.Equal(7.0, _t.Max(3, 7, 5));
      Assert.Equal(3.0, _t.Min(3, 7, 5));
      Assert.Throws<IndexOutOfRangeException>(() => _t.Max());
      Assert.True(_t.Oder(false, true));
      Assert.False(_t.Oder(false, false));
      Assert.Equal("abc", _t.Verketten("a", "b", "c"));
    }

    [Fact]
    public void ExcelEquals_und_Wenn()
    {
      // ExcelEquals treats an empty string, null and 0.0 as equal to one another, like a blank
      // cell. It compares text with case, so a and A differ.
      Assert.True(_t.ExcelEquals(2.0, 2.0));
      Assert.True(_t.ExcelEquals("", null));
      Assert.False(_t.ExcelEquals("a", "A"));
      Assert.True(_t.ExcelEquals(0.0, ""));
      Assert.True(_t.ExcelEquals(null, 0.0));
      Assert.False(_t.ExcelEquals(1.0, ""));

      // only the chosen branch is evaluated
      Assert.Equal(1.0, _t.Wenn(true, () => 1, () => { throw new InvalidOperationException(); }));
      // Wenn takes delegates, so the branch it does not choose never runs.
      Assert.Equal(2.0, _t.Wenn(false, () => { throw new InvalidOperationException(); }, () => 2));
    }
  }
}
