/*
 * Describes a rectangular block of cells between two Fields, tied to a workbook that may be null.
 * Create and TryParse read an address such as Sheet1!A1:B3 or a single cell. SetData writes a list
 * of values into the matching Excel cells in one assignment. ToString renders the address back,
 * which Serie.SetData uses to rebuild a series formula.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Privivan.ExcelBooster {
  public class Range  {
    #region fields
    private Field _start;
    private Field _end;
    private Workbook _wb;
    #endregion

    public Range(Workbook workbook, Field start, Field end) {
      _wb = workbook;
      _start = start;
      _end = end;
    }

    public static bool TryParse(Workbook workbook, string defaultWorksheet, string expression, out Range range) {
      range = Create(workbook, defaultWorksheet, expression, false);
      return range != null;
    }

    public static Range Create(Workbook workbook, string defaultWorksheet, string expression) {
      return Create(workbook, defaultWorksheet, expression, true);
    }

    /// <summary>
    /// Failures throw or return null depending on throwError; more than one ':' takes the same
    /// path.
    /// </summary>
    private static Range Create(Workbook workbook, string defaultWorksheet, string expression, bool throwError) {
      if (string.IsNullOrEmpty(expression)) {
        if (throwError) {
          throw new ArgumentNullException("expression");
        }
        return null;
      }
      Field start;
      Field end;
      string[] parts = expression.Split(':');
      if (parts.Length == 1) {
        start = Field.Create(defaultWorksheet, parts[0], throwError);
        if (start == null) {
          return null;
        }
        // A single cell becomes a range whose end is a copy of the start.
        end = new Field(start.Worksheet, start.RowIndex, start.ColumnIndex);
      } else if (parts.Length == 2) {
        start = Field.Create(defaultWorksheet, parts[0], throwError);
        if (start == null) {
          return null;
        }
        // The end inherits the start's worksheet, so Sheet1!A1:B2 puts B2 on Sheet1.
        end = Field.Create(start.Worksheet, parts[1], throwError);
        if (end == null) {
          return null;
        }
      } else {
        if (throwError) {
          throw new NotImplementedException("Cannot handle " + expression);
        }
        return null;
      }
      Range result = new Range(workbook, start, end);
      return result;
    }

    #region Properties
    public Field Start {
      get {
        return _start;
      }
    }

    public Field End {
      get {
        return _end;
      }
    }
  
    #endregion

  

    #region public Methods
    public void SetData<T>(IList<T> data) {
      // C4:E6 gives 3 columns and 3 rows, and data must then hold exactly 3 items, one per row.
      Int32 nCols = Matrix.ColumnIndex(_end.ColumnIndex) - Matrix.ColumnIndex(_start.ColumnIndex) + 1;
      Int32 nRows = _end.RowIndex - _start.RowIndex + 1;
      if (nRows != data.Count) {
        throw new InvalidOperationException("Range count != data count");
      }
      Object[,] wbData = new Object[nRows, nCols];
      for (Int32 row = 0; row < nRows; row++) {
        if (nCols == 1) {
          wbData[row, 0] = data[row];
        } else {
          // With several columns each item must be an IList<Object> with exactly one value per
          // column; any other item makes the cast throw InvalidCastException.
          IList<Object> rowObject = (IList<Object>)data[row];
          if (rowObject.Count != nCols) {
            throw new InvalidOperationException("column count != data count");
          }
          for (Int32 col = 0; col < nCols; col++) {
            wbData[row, col] = rowObject[col];
          }
        }

      }
      var worksheet = _wb.GetWorksheet(_start.Worksheet);
      var range = worksheet.Range[_start.ToShortString(), _end.ToShortString()];
      // The whole block is written through one assignment of a 2-D array to the Excel range's
      // Value.
      range.Value = wbData;
    }

    public override string ToString()
    {
      if (_start.Worksheet != _end.Worksheet)
      {
        throw new NotSupportedException("Cannot handle different worksheets");
      }
      // The start prints with its sheet and the end without it, giving Sheet1!A1:A5.
      String result = String.Format("{0}:{1}{2}", _start, _end.ColumnIndex, _end.RowIndex);
      return result;
    }

    #endregion

  }
}
