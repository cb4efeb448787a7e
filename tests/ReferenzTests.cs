/*
 * Tests the reference types of ExcelBooster: Field for one cell, Range for a pair of cells, Matrix
 * for a grid read and written through delegates, and StringText for splitting text outside quotes.
 * Two static helpers of Coder are tested as well. Every test uses only literals and its own
 * objects, with no workbook.
 */
using System;
using System.Collections.Generic;
using Privivan.ExcelBooster;
using Xunit;

namespace Privivan.Tests
{
  public class ReferenzTests
  {
    [Fact]
    public void Field_liest_Blatt_Spalte_und_Zeile()
    {
      // The sheet in the reference overrides the default sheet, and quotes and $ marks are
      // dropped. ToString gives the plain sheet!cell form.
      Field field = Field.Create("Blatt", "'Daten'!$AB$12");
      Assert.Equal("Daten", field.Worksheet);
      // Field.ColumnIndex holds the column letters, unlike Matrix.ColumnIndex below, which returns
      // a zero-based number.
      Assert.Equal("AB", field.ColumnIndex);
      Assert.Equal(12, field.RowIndex);
      Assert.Equal("Daten!AB12", field.ToString());
      Assert.Equal("AB12", field.ToShortString());
      Assert.Equal("Blatt", Field.Create("Blatt", "C3").Worksheet);

      Field ungueltig;
      // TryParse returns false for a column without a row, for lower-case letters and for a null
      // sheet. Create throws NotImplementedException on lower-case text.
      Assert.False(Field.TryParse("Blatt", "B", out ungueltig));
      Assert.False(Field.TryParse("Blatt", "b2", out ungueltig));
      Assert.False(Field.TryParse(null, "B2", out ungueltig));
      Assert.Throws<NotImplementedException>(() => Field.Create("Blatt", "b2"));

      // by row first, then column
      Assert.True(Field.Create("B", "Z1").CompareTo(Field.Create("A", "A2")) < 0);
      // Z1 sorts before A2 because row 1 comes before row 2, and A2 sorts before B2 on the same
      // row, in both cases regardless of the sheet names.
      Assert.True(Field.Create("B", "A2").CompareTo(Field.Create("A", "B2")) < 0);
    }

    [Fact]
    public void Range_aus_Text_und_zurueck()
    {
      // The text is read against the default sheet Blatt, which ToString writes once for the whole
      // range.
      Range range = Range.Create(null, "Blatt", "B2:D5");
      Assert.Equal("Blatt!B2:D5", range.ToString());
      // A sheet given in the text overrides the default for End.
      Assert.Equal("Andere", Range.Create(null, "Blatt", "Andere!B2:D5").End.Worksheet);
      // A single cell gives a Range whose End is that cell.
      Range zelle = Range.Create(null, "Blatt", "C3");
      Assert.Equal("C3", zelle.End.ToShortString());

      Range ungueltig;
      // Text with two colons and empty text both fail TryParse. Create throws
      // NotImplementedException on the first and ArgumentNullException on null.
      Assert.False(Range.TryParse(null, "Blatt", "A1:B2:C3", out ungueltig));
      Assert.False(Range.TryParse(null, "Blatt", "", out ungueltig));
      Assert.Throws<NotImplementedException>(() => Range.Create(null, "Blatt", "A1:B2:C3"));
      Assert.Throws<ArgumentNullException>(() => Range.Create(null, "Blatt", null));
      // A Range spanning two sheets can be built but cannot be turned into text.
      Assert.Throws<NotSupportedException>(() => new Range(null, Field.Create("A", "A1"), Field.Create("B", "B2")).ToString());
    }

    [Fact]
    public void Matrix_Spaltennamen_und_Bereichsfelder()
    {
      // ColumnName is one-based, so 1 is A and 28 is AB (26 + 2), and 0 gives an empty string.
      // ColumnIndex is zero-based, so AB is 27, and lower case gives -1.
      Assert.Equal("A", Matrix.ColumnName(1));
      Assert.Equal("Z", Matrix.ColumnName(26));
      Assert.Equal("AB", Matrix.ColumnName(28));
      Assert.Equal("", Matrix.ColumnName(0));
      Assert.Equal(0, Matrix.ColumnIndex("A"));
      Assert.Equal(27, Matrix.ColumnIndex("AB"));
      Assert.Equal(-1, Matrix.ColumnIndex("a"));
      int index;
      // A full cell reference is not a column name.
      Assert.False(Matrix.TryGetColumnIndex("A1", out index));

      var namen = new List<string>();
      // With true, every cell is listed row by row, and columns Y to AB cross the Z/AA boundary.
      // With false, only the two corners are listed, so index 1 is C9.
      foreach (Field field in Matrix.GetRangeFields("Y1:AB2", "Blatt", true))
      {
        namen.Add(field.ToString());
      }
      Assert.Equal(new[] { "Blatt!Y1", "Blatt!Z1", "Blatt!AA1", "Blatt!AB1", "Blatt!Y2", "Blatt!Z2", "Blatt!AA2", "Blatt!AB2" }, namen);
      List<Field> ecken = Matrix.GetRangeFields("B2:C9", "Blatt", false);
      Assert.Equal("Blatt!C9", ecken[1].ToString());
      // Ranges whose ends name different sheets throw.
      Assert.Throws<InvalidOperationException>(() => Matrix.GetRangeFields("Blatt!A1:Andere!B2", "Blatt", true));
    }

    [Fact]
    public void Matrix_liest_und_setzt_ueber_Methoden()
    {
      var matrix = new Matrix(2, 2);
      double zahl = 1;
      string text = "a";
      matrix.SetGetDoubleMethod("B", 2, () => zahl);
      matrix.SetSetDoubleMethod("B", 2, wert => zahl = wert);
      matrix.SetGetStringMethod("A", 1, () => text);
      matrix.SetSetStringMethod("A", 1, wert => text = wert);

      // Values are converted to the type of the cell's delegate: the text 4 becomes a number in
      // B2, and the number 7 becomes the text 7 in A1. GetString on a number cell gives its text.
      matrix.SetValue(2, 2, "4");
      Assert.Equal(4.0, matrix.GetValue(2, 2));
      Assert.Equal("4", matrix.GetString(2, 2));
      matrix.SetDouble(2, 2, 5);
      Assert.Equal(5.0, matrix.GetDouble(2, 2));
      matrix.SetValue(1, 1, 7);
      Assert.Equal("7", matrix.GetValue(1, 1));
      matrix.SetString(1, 1, "b");
      Assert.Equal("b", matrix.GetString(1, 1));

      // Cells without delegates throw both when read and when written.
      Assert.Throws<InvalidOperationException>(() => matrix.GetValue(1, 2));
      Assert.Throws<InvalidOperationException>(() => matrix.SetValue(1, 2, 1));
    }

    [Fact]
    public void Matrix_zaehlt_Zeilen_und_Spalten_wie_angelegt()
    {
      var matrix = new Matrix(3, 2);
      Assert.Equal(3, matrix.RowCount);
      Assert.Equal(2, matrix.ColumnCount);
    }

    [Fact]
    public void Matrix_Bereich_setzt_die_Felder_der_Basis()
    {
      var basis = new Matrix(3, 3);
      double zahl = 0;
      string text = null;
      basis.SetGetDoubleMethod("B", 2, () => zahl);
      basis.SetSetDoubleMethod("B", 2, wert => zahl = wert);
      basis.SetSetStringMethod("C", 3, wert => text = wert);
      // Row 1, column 1 of the sub-matrix over B2:C3 is B2 of basis, so (1, 1) writes B2 and (2,
      // 2) writes C3.
      var bereich = new Matrix(basis, Field.Create("T", "B2"), Field.Create("T", "C3"));

      bereich.SetDouble(1, 1, 5);
      Assert.Equal(5.0, basis.GetDouble(2, 2));
      bereich.SetValue(2, 2, "x");
      Assert.Equal("x", text);
    }

    [Fact]
    public void StringText_teilt_nicht_in_Zeichenketten()
    {
      // Semicolons inside quotes do not split, and the quotes stay in the parts.
      List<string> teile = new StringText("=SERIES(\"a;b\";Blatt!A1:A2;Blatt!B1:B2;1)").Split(';');
      Assert.Equal(new[] { "=SERIES(\"a;b\"", "Blatt!A1:A2", "Blatt!B1:B2", "1)" }, teile);
      Assert.Equal(new[] { "\"x\"", "\"y\" z" }, new StringText("\"x\", \"y\" z").Split(new[] { ", " }, StringSplitOptions.None));
      // An unclosed quote already throws in the constructor.
      Assert.Throws<InvalidOperationException>(() => new StringText("\"offen"));
    }

    [Fact]
    public void Coder_GetSubpart_und_GetFields()
    {
      // GetSubpart returns the index of the first separator outside brackets and quotes. That is
      // 10 after SUM(A1,B2), 5 after "a,b", and -1 when there is none. An unclosed bracket throws.
      Assert.Equal(10, Coder.GetSubpart("SUM(A1,B2),C3", ","));
      Assert.Equal(5, Coder.GetSubpart("\"a,b\",c", ","));
      Assert.Equal(-1, Coder.GetSubpart("A1+B2", ","));
      Assert.Throws<InvalidOperationException>(() => Coder.GetSubpart("SUM(A1,B2", ","));

      var felder = new List<Field>();
      // GetFields fills the list in formula order. It expands ranges into their cells and gives
      // unqualified cells the default sheet Haupt.
      Coder.GetFields("=A1+Blatt!B2*SUM(C1:C2)", "Haupt", ref felder);
      Assert.Equal(new[] { "Haupt!A1", "Blatt!B2", "Haupt!C1", "Haupt!C2" }, felder.ConvertAll(f => f.ToString()));
    }
  }
}
