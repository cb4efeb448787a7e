/*
 * Lets a subclass evaluate a spreadsheet in C#. The subclass supplies named worksheets as Matrix
 * grids of per-cell getter and setter delegates, and receives input values through InitValueList.
 * Callers either call InitValues and then Run(), or call Run with arguments, which clears, loads
 * the inputs and evaluates in one step. Cells are read and written by address through the
 * indexers, which parse the address with Field and reach the lazily built worksheet dictionary.
 * The remaining helpers mirror spreadsheet functions: lookup, IF, OR, concatenation, ranges, sum,
 * max and min.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Privivan.ExcelBooster {
  public abstract class BoostedBase {

    #region abstract Methods
    /// <summary>
    /// Called on the first access to Worksheets, not again while the result is cached; the keys are
    /// the sheet names used in addresses.
    /// </summary>
    protected abstract Dictionary<string, Matrix> CreateWorksheets();
    #endregion

    #region public abstract Methods
    
    public abstract void Clear(Boolean includeInitFields);

    /// <summary>
    /// Receives the inputs in the order given to InitValues or Run, after Clear(true) has run.
    /// </summary>
    public abstract void InitValueList(IList<Object> values);

    public abstract IList<Object> Run();
    #endregion
    #region public Methods
    public void InitValues(params object[] values) {
      Clear(true);
      var valueList = new List<Object>(values);
      InitValueList(valueList);
    }

    /// <summary>
    /// The first argument is kept apart from the params array, so a call with no arguments binds to
    /// the abstract Run() instead of this overload.
    /// </summary>
    public IList<Object> Run(Object o, params Object[] values) {
      Clear(true);
      var valueList = new List<Object>();
      valueList.Add(o);
      valueList.AddRange(values);
      InitValueList(valueList);
      var result = Run();
      return result;
    }
    #endregion

    #region indexer
    /// <summary>
    /// The address must name its sheet, as in Sheet1!B3. It is parsed with no default worksheet, so
    /// a bare B3 makes Field.Create throw NotImplementedException.
    /// </summary>
    public object this[string field] {
      get {
        var nextField = Field.Create(null, field);
        return this[nextField.Worksheet, nextField.ColumnIndex, nextField.RowIndex];
      }
      set {
        var nextField = Field.Create(null, field);
        this[nextField.Worksheet, nextField.ColumnIndex, nextField.RowIndex] = value;
      }
    }

    public object this[string worksheet, String column, int row] {
      get {
        Matrix matrix = Worksheets[worksheet];
        // Matrix.ColumnIndex is 0-based while GetValue takes 1-based columns, hence the +1: column
        // B gives 1 + 1 = 2.
        var columnIndex = Matrix.ColumnIndex(column) + 1;
        return matrix.GetValue(row, columnIndex);
      }
      set {
        // Each write first calls Clear(false), whereas InitValues and Run pass true.
        Clear(false);
        var matrix = Worksheets[worksheet];
        var columnIndex = Matrix.ColumnIndex(column) + 1;
        matrix.SetValue(row, columnIndex, value);
      }
    }
    #endregion

    #region Excel->VB6 Methods
    //
    // SVERWEIS
    // WENN
    // ODER
    // VERKETTEN
    // BEREICH
    // =
    // Summe
    // Max
    // Min
    //
    public double SVerweis(double template, Matrix matrix, int column, bool sorted) {
      // Looks template up in the first column and returns the value from the given 1-based column
      // of the matching row. An exact match returns at once. Otherwise, when sorted, the row held
      // in bestIndex is used, and each row whose key is below template replaces it. With keys 1,
      // 3, 5 and template 4, the row with key 3 is taken; if no key is below template, the first
      // row is. Unsorted and unmatched throws InvalidOperationException.
      int bestIndex = 0;
      var max = Double.MinValue;
      for (var i = 0; i < matrix.RowCount; i++) {
        var next = matrix.GetDouble(i + 1, 1);
        if (sorted && next < template && next > max) {
          bestIndex = i;
        }
        if (next == template) {
          var result = matrix.GetDouble(i + 1, column);
          return result;
        }
      }
      if (sorted) {
        var result = matrix.GetDouble(bestIndex + 1, column);
        return result;
      }
      throw new InvalidOperationException(String.Format("Template {0} not found", template));
    }

    public double SVerweis(string template, Matrix matrix, int column, bool sorted) {
      // A case-sensitive pass over all rows runs first, and only if it finds nothing does a second
      // pass accept a case-insensitive match. An exact row therefore wins even when a differently
      // cased one comes earlier.
      for (var i = 0; i < matrix.RowCount; i++) {
        var next = matrix.GetString(i + 1, 1);
        if (next == template) {
          var result = matrix.GetDouble(i + 1, column);
          return result;
        }
      }
      for (var i = 0; i < matrix.RowCount; i++) {
        var next = matrix.GetString(i + 1, 1);
        if (next.Equals(template, StringComparison.InvariantCultureIgnoreCase)) {
          var result = matrix.GetDouble(i + 1, column);
          return result;
        }
      }
      throw new InvalidOperationException(String.Format("Template '{0}' not found", template));
    }

    public double Summe(params double[] adds) {
      // An empty call returns 0.
      var nAdds = adds.Length;
      double result = 0;
      for (var i = 0; i < nAdds; i++) {
        result += adds[i];
      }
      return result;
    }
    public double Max(params double[] parts) {
      int nParts = parts.Length;
      // Starts from the first element, so at least one value is needed; an empty call throws
      // IndexOutOfRangeException. Min works the same way.
      double result = parts[0];
      for (var i = 1; i < nParts; i++) {
        result = Math.Max(result, parts[i]);
      }
      return result;
    }

    public double Min(params double[] parts) {
      int nParts = parts.Length;
      double result = parts[0];
      for (var i = 1; i < nParts; i++) {
        result = Math.Min(result, parts[i]);
      }
      return result;
    }

    public bool ExcelEquals(double x, double y) {
      return x == y;
    }

    public bool ExcelEquals(string x, string y) {
      // Null and empty strings are both mapped to null so that they compare equal.
      if (String.IsNullOrEmpty(x)) {
        x = null;
      }
      if (String.IsNullOrEmpty(y)) {
        y = null;
      }
      return x == y;
    }

    public bool ExcelEquals(double x, string y) {
      // Only zero matches a blank string: (0, "") is true, while (0, "0") and (1, "") are false.
      if (x != 0) {
        return false;
      }
      var result = String.IsNullOrEmpty(y);
      return result;
    }

    public bool ExcelEquals(string x, double y) {
      return ExcelEquals(y, x);
    }

    /// <summary>
    /// Both branches arrive as delegates, so only the chosen one is evaluated.
    /// </summary>
    public double Wenn(Boolean condition, GetDoubleMethod trueValue, GetDoubleMethod falseValue) {
      if (condition) {
        return trueValue();
      }
      return falseValue();
    }

    public bool Oder(params bool[] conditions) {
      var nConditions = conditions.Length;
      var result = conditions[0];
      // The loop stops as soon as one condition is true; an empty call throws
      // IndexOutOfRangeException at conditions[0].
      for (var i = 1; !result && i < nConditions; i++) {
        result |= conditions[i];
      }
      return result;
    }

    public String Verketten(params String[] parts) {
      StringBuilder result = new StringBuilder();
      foreach (var s in parts) {
        result.Append(s);
      }
      return result.ToString();
    }

    /// <summary>
    /// The returned Matrix is a view sharing the sheet's delegate arrays, so reads and writes
    /// through it reach the sheet's cells.
    /// </summary>
    public Matrix Range(Field start, Field end) {
      string startSheetName = start.Worksheet;
      if (end.Worksheet != startSheetName) {
        throw new InvalidOperationException(String.Format("Start Worksheet '{0}' <> End Worksheet '{1}'",
          startSheetName, end.Worksheet));
      }
      var sheet = Worksheets[startSheetName];
      var result = new Matrix(sheet, start, end);
      return result;
    }

    public Matrix Range(string worksheet, string range) {
      // With getAllFields false, GetRangeFields returns just the start and end; a single cell such
      // as A1 yields A1 twice.
      var rangeFields = Matrix.GetRangeFields(range, worksheet, false);
      var matrix = Range(rangeFields[0], rangeFields[1]);
      return matrix;
    }
    #endregion

    #region private Properties

    protected Dictionary<string, Matrix> Worksheets {
      get {
        // Built once on first use and cached; the indexers, both Range methods and subclass code
        // share this dictionary.
        if (_worksheets == null) {
          _worksheets = CreateWorksheets();
        }
        return _worksheets;
      }
    }
    #endregion

    #region fields
    private Dictionary<string, Matrix> _worksheets;
    #endregion
  }
}
