/*
 * Models a worksheet as a grid of cell delegates: each cell has optional getters and setters for a
 * double and for a string, installed through the SetGet and SetSet methods. The second constructor
 * makes a rectangular view that shares another Matrix's four arrays and offsets every access by
 * its start row and column; BoostedBase.Range creates these views. Get and Set methods take a
 * 1-based row and column relative to the view and use whichever delegate is present. Static
 * helpers convert between column letters and indices and expand ranges into fields.
 */
using System;
using System.Collections.Generic;

namespace Privivan.ExcelBooster {
  public class Matrix {
    #region fields
    private GetDoubleMethod[,] _getDoubleMethods;
    private GetStringMethod[,] _getStringMethods;
    private SetDoubleMethod[,] _setDoubleMethods;
    private SetStringMethod[,] _setStringMethods;
    private readonly int _rowStart;
    private readonly int _rowEnd;
    private readonly int _columnStart;
    private readonly int _columnEnd;
    #endregion

    #region constructors
    public Matrix(int nRows, int nColumns) {
      _getDoubleMethods = new GetDoubleMethod[nRows, nColumns];
      _getStringMethods = new GetStringMethod[nRows, nColumns];
      _setDoubleMethods = new SetDoubleMethod[nRows, nColumns];
      _setStringMethods = new SetStringMethod[nRows, nColumns];
      _rowStart = 0;
      _rowEnd = nRows - 1;
      _columnStart = 0;
      _columnEnd = nColumns - 1;
    }

    /// <summary>
    /// A view onto the basis grid: getters and setters reach the basis cells. Row and column bounds
    /// become 0-based and inclusive.
    /// </summary>
    public Matrix(Matrix basis, Field start, Field end) {
      _getDoubleMethods = basis._getDoubleMethods;
      _getStringMethods = basis._getStringMethods;
      _setDoubleMethods = basis._setDoubleMethods;
      _setStringMethods = basis._setStringMethods;
      // A view starting at B3 gets _rowStart 2 and _columnStart 1.
      _rowStart = start.RowIndex - 1;
      _rowEnd = end.RowIndex - 1;
      _columnStart = ColumnIndex(start.ColumnIndex);
      _columnEnd = ColumnIndex(end.ColumnIndex);
    }
    #endregion

    #region Properties
    public int RowCount {
      get {
        return _rowEnd - _rowStart + 1;
      }
    }

    public int ColumnCount {
      get {
        return _columnEnd - _columnStart + 1;
      }
    }
    #endregion
    
    #region public static Methods
    public static List<Field> GetRangeFields(string range, String currentWorksheet, Boolean getAllFields) {
      // Parses with no workbook, and start and end must lie on the same sheet. With getAllFields
      // the cells are listed row by row, so A1:B2 gives A1, B1, A2, B2.
      var r = Range.Create(null, currentWorksheet, range);
      var startField = r.Start;
      var endField = r.End;
      if (startField.Worksheet != endField.Worksheet) {
        throw new InvalidOperationException("Worksheets differ in " + range);
      }
      var result = new List<Field>();
      if (getAllFields) {
        for (int rowIndex = startField.RowIndex; rowIndex <= endField.RowIndex; rowIndex++) {
          for (var nextCol = startField.ColumnIndex; LessEqual(nextCol, endField.ColumnIndex); nextCol = NextCol(nextCol)) {
            result.Add(new Field(startField.Worksheet, rowIndex, nextCol));
          }
        }
      }
      else {
        result.Add(startField);
        result.Add(endField);
      }
      return result;
    }

    /// <summary>
    /// Orders column names as a sheet does: a shorter name comes first, so Z precedes AA, and names
    /// of equal length fall back to string comparison.
    /// </summary>
    private static bool LessEqual(string column0, string column1) {
      var l0 = column0.Length;
      var l1 = column1.Length;
      var diffLength = l0 - l1;
      if (diffLength > 0) {
        return false;
      }
      if (diffLength < 0) {
        return true;
      }
      var diff = column0.CompareTo(column1);
      return diff <= 0;
    }

    #endregion
    #region public Methods
    #region Get
    public double GetDouble(int row, int column) {
      // row and column are 1-based within the view: in a view starting at B3, GetDouble(1, 1)
      // reads array cell [2, 1], which is B3. A cell without a getter throws
      // NullReferenceException.
      GetDoubleMethod method = _getDoubleMethods[row - 1 + _rowStart, column - 1 + _columnStart];
      return method();
    }

    public string GetString(int row, int column) {
      GetStringMethod method = _getStringMethods[row - 1 + _rowStart, column - 1 + _columnStart];
      // With no string getter, the double getter's value is formatted with ToString, so the text
      // follows the current culture.
      if (method != null) {
        return method();
      }
      GetDoubleMethod dMethod = _getDoubleMethods[row - 1 + _rowStart, column - 1 + _columnStart];
      return dMethod().ToString();
    }

    public object GetValue(int row, int column) {
      GetDoubleMethod method = _getDoubleMethods[row - 1 + _rowStart, column - 1 + _columnStart];
      // A double getter takes precedence over a string getter; a cell with neither throws.
      if (method != null) {
        return method();
      }
      GetStringMethod sMethod = _getStringMethods[row - 1 + _rowStart, column - 1 + _columnStart];
      if (sMethod != null) {
        return sMethod();
      }
      throw new InvalidOperationException("Field not calculated");
    }
    #endregion


    #region SetMethods
    public void SetDouble(int row, int column, double value) {
      SetDoubleMethod method = _setDoubleMethods[row - 1 + _rowStart, column - 1 + _columnStart];
      method(value);
    }

    public void SetString(int row, int column, string value) {
      SetStringMethod method = _setStringMethods[row - 1 + _rowStart, column - 1 + _columnStart];
      method(value);
    }

    public void SetValue(int row, int column, object value) {
      SetDoubleMethod method = _setDoubleMethods[row - 1 + _rowStart, column - 1 + _columnStart];
      if (method != null) {
        method(Convert.ToDouble(value));
      }else {
        SetStringMethod sMethod = _setStringMethods[row - 1 + _rowStart, column - 1 + _columnStart];
        if (sMethod != null) {
          sMethod(string.Format("{0}", value));
          return;
        }
        throw new InvalidOperationException("Field not settable");
      }
    }
    #endregion
    #region Set Method
    
    /// <summary>
    /// Here the column is the absolute index from ColumnIndex, and only the row is offset by
    /// _rowStart; on a full sheet the row is 1-based.
    /// </summary>
    public void SetGetDoubleMethod(string column, int row, GetDoubleMethod method) {
      int columnIndex = ColumnIndex(column);
      _getDoubleMethods[row - 1 + _rowStart, columnIndex] = method;
    }

    public void SetGetStringMethod(string column, int row, GetStringMethod method) {
      int columnIndex = ColumnIndex(column);
      _getStringMethods[row - 1 + _rowStart, columnIndex] = method;
    }

    public void SetSetDoubleMethod(string column, int row, SetDoubleMethod method) {
      int columnIndex = ColumnIndex(column);
      _setDoubleMethods[row - 1 + _rowStart, columnIndex] = method;
    }

    public void SetSetStringMethod(string column, int row, SetStringMethod method) {
      int columnIndex = ColumnIndex(column);
      _setStringMethods[row - 1 + _rowStart, columnIndex] = method;
    }
    #endregion
    #endregion

    #region static Methodes
    /// <summary>
    /// Returns the next column name by carrying trailing Z's: AZ becomes BA, and an all-Z name
    /// grows by one letter, so ZZ becomes AAA.
    /// </summary>
    private static String NextCol(String col) {

      int len = col.Length - 1;
      char lastChar = col[len];
      if (lastChar == 'Z') {
        var nZ = len;
        var appendix = "";
        while (lastChar == 'Z') {
          if (nZ == 0) {
            return "AA" + appendix;
          }
          appendix += "A";
          nZ--;
          lastChar = col[nZ];
        }
        lastChar = (char) (lastChar + 1);
        return col.Substring(0, nZ) + lastChar + appendix;
      }
      lastChar = (char) (lastChar + 1);
      return col.Substring(0, len) + lastChar;
    }

    /// <summary>
    /// Turns a 1-based column number into letters, counting in base 26 with no zero digit. For 28:
    /// (27 % 26) gives B, then 27 / 26 = 1 gives A, so the result is AB. Zero or less gives an
    /// empty string.
    /// </summary>
    public static string ColumnName(int column) {
      var radix = 'Z' - 'A' + 1;
      String result = "";
      while (column > 0) {
        var low = (char) ((column - 1) % radix + 'A');
        result = low + result;
        column = (column - 1) / radix;
      }
      return result;
    }

    /// <summary>
    /// Returns -1 for a name containing anything other than A to Z.
    /// </summary>
    public static int ColumnIndex(string column) {
      int index;
      if (TryGetColumnIndex(column, out index)) {
        return index;
      }
      return -1;
    }

    public static bool TryGetColumnIndex(string column, out int index) {
      index = 0;
      const int radix = 'Z' - 'A' + 1;
      for (int i = 0, nCols = column.Length; i < nCols; i++) {
        int next = column[i] - 'A';
        if (next < 0 || next >= radix) {
          return false;
        }
        // Accumulates a 1-based value and subtracts one at the end, so the result is 0-based. For
        // AB: A gives 1, then 26 + 2 = 28, so the result is 27, and ColumnName needs that plus
        // one. An empty name yields -1 and still returns true.
        index = radix * index + next + 1;
      }
      index = index - 1;
      return true;
    }
    #endregion
  }

  #region Delegates
  public delegate double GetDoubleMethod();
  public delegate string GetStringMethod();
  public delegate void SetDoubleMethod(double value);
  public delegate void SetStringMethod(string value);
  #endregion
}
