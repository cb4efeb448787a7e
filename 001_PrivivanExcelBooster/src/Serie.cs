using Privivan.ExcelBooster;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;

namespace Privivan.ExcelBooster {

  /// <summary>
  /// Wraps a chart series whose formula is read as four ','-separated parts, with the x and y
  /// ranges as the second and third.
  /// </summary>
  public class Serie {
    #region constructors
    internal Serie(Workbook workbook, Microsoft.Office.Interop.Excel.Series serie) {
      _wb = workbook;
      _serie = serie;
    }
    #endregion

    #region public Methods

    public void SetData<T>(IList<T> x, IList<T> y) {
      if (x == null) {
        throw new ArgumentNullException("x");
      }
      if (y == null) {
        throw new ArgumentNullException("y");
      }
      if (x.Count != y.Count) {
        throw new InvalidOperationException("Length of x and y differ");
      }
      // Quoted names in the formula are masked so a ',' inside them does not create extra parts.
      StringText t = new StringText(_serie.Formula);
      var c = t.Split(',');
      if (c.Count != 4) {
        throw new NotSupportedException("Cannot interpret " + t);
      }
      var xRange = Range.Create(_wb, null, c[1]);
      var yRange = Range.Create(_wb, null, c[2]);
      if (xRange.Start.ColumnIndex != xRange.End.ColumnIndex) {
        throw new NotSupportedException("Cannot handle multi columns in " + c[1]);
      }
      if (yRange.Start.ColumnIndex != yRange.End.ColumnIndex) {
        throw new NotSupportedException("Cannot handle multi columns in " + c[2]);
      }
      var xStart = xRange.Start;
      // Each range keeps its start cell and its length is resized to the data count, e.g. start B2
      // with 5 values ends at B6.
      var xEnd = new Field(xStart.Worksheet, xStart.RowIndex + x.Count - 1, xStart.ColumnIndex);
      var yStart = yRange.Start;
      var yEnd = new Field(yStart.Worksheet, yStart.RowIndex + y.Count - 1, yStart.ColumnIndex);
      xRange = new Range(_wb, xStart, xEnd);
      yRange = new Range(_wb, yStart, yEnd);
      xRange.SetData(x);
      yRange.SetData(y);
      var formula = String.Format("{0},{1},{2},{3}", c[0], xRange, yRange, c[3]);
      _serie.Formula = formula;
    }


    #endregion

    #region Fields
    private Workbook _wb;
    private Microsoft.Office.Interop.Excel.Series _serie;
    #endregion
  }
}
