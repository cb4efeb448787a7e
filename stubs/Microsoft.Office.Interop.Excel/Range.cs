// Stands in for Excel's interop (Microsoft.Office.Interop.Excel): a block of cells read and written
// through NPOI. Formulas are evaluated by NPOI's evaluator.
using System;
using System.Collections.Generic;
using System.Globalization;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel {
  public class Range {
    private readonly Worksheet _worksheet;
    // 0-based, inclusive
    private readonly int _row;
    private readonly int _column;
    private readonly int _lastRow;
    private readonly int _lastColumn;

    internal Range(Worksheet worksheet, int row, int column, int lastRow, int lastColumn) {
      _worksheet = worksheet;
      _row = row;
      _column = column;
      _lastRow = lastRow;
      _lastColumn = lastColumn;
    }

    /// <summary>
    /// One cell, 1-based and counted from the range's first cell.
    /// </summary>
    public Range this[int row, int column] {
      get {
        return new Range(_worksheet, _row + row - 1, _column + column - 1, _row + row - 1, _column + column - 1);
      }
    }

    /// <summary>
    /// The block between two cell addresses such as "B2" and "D5".
    /// </summary>
    public Range this[string cell1, string cell2] {
      get {
        var first = new CellReference(cell1);
        var last = new CellReference(cell2);
        return new Range(_worksheet, first.Row, first.Col, last.Row, last.Col);
      }
    }

    public int Row {
      get {
        return _row + 1;
      }
    }

    public int Column {
      get {
        return _column + 1;
      }
    }

    public List<Range> Rows {
      get {
        var result = new List<Range>();
        for (int r = _row; r <= _lastRow; r++) {
          result.Add(new Range(_worksheet, r, _column, r, _lastColumn));
        }
        return result;
      }
    }

    public List<Range> Columns {
      get {
        var result = new List<Range>();
        for (int c = _column; c <= _lastColumn; c++) {
          result.Add(new Range(_worksheet, _row, c, _lastRow, c));
        }
        return result;
      }
    }

    /// <summary>
    /// "=" and the formula (English, ',' between arguments) for a formula cell, else the value as
    /// invariant text, "" when empty.
    /// </summary>
    public string Formula {
      get {
        ICell cell = Cell;
        if (cell != null && cell.CellType == CellType.Formula) {
          return "=" + cell.CellFormula;
        }
        return Convert.ToString(Value2, CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// The evaluated value of the first cell: double, string, bool or null.
    /// </summary>
    public object Value2 {
      get {
        ICell cell = Cell;
        CellValue value = cell == null ? null : _worksheet.Workbook.Evaluator.Evaluate(cell);
        if (value == null) {
          return null;
        }
        switch (value.CellType) {
          case CellType.Numeric:
            return value.NumberValue;
          case CellType.String:
            return value.StringValue;
          case CellType.Boolean:
            return value.BooleanValue;
          default:
            return null;
        }
      }
    }

    /// <summary>
    /// The first cell's value as displayed with its number format.
    /// </summary>
    public string Text {
      get {
        ICell cell = Cell;
        return cell == null ? "" : new DataFormatter().FormatCellValue(cell, _worksheet.Workbook.Evaluator);
      }
    }

    public Validation Validation {
      get {
        return new Validation(_worksheet.Sheet, _row, _column);
      }
    }

    /// <summary>
    /// Writes an object[,] into the cells, replacing formulas.
    /// </summary>
    public object Value {
      set {
        var data = (object[,]) value;
        ISheet sheet = _worksheet.Sheet;
        for (int r = 0; r < data.GetLength(0); r++) {
          IRow row = sheet.GetRow(_row + r) ?? sheet.CreateRow(_row + r);
          for (int c = 0; c < data.GetLength(1); c++) {
            ICell cell = row.GetCell(_column + c) ?? row.CreateCell(_column + c);
            SetValue(cell, data[r, c]);
          }
        }
        _worksheet.Workbook.Evaluator.ClearAllCachedResultValues();
      }
    }

    private ICell Cell {
      get {
        IRow row = _worksheet.Sheet.GetRow(_row);
        return row == null ? null : row.GetCell(_column);
      }
    }

    private static void SetValue(ICell cell, object value) {
      cell.SetCellType(CellType.Blank);
      if (value is string) {
        cell.SetCellValue((string) value);
      } else if (value is bool) {
        cell.SetCellValue((bool) value);
      } else if (value != null) {
        cell.SetCellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
      }
    }
  }

  public class Validation {
    private readonly ISheet _sheet;
    private readonly int _row;
    private readonly int _column;

    internal Validation(ISheet sheet, int row, int column) {
      _sheet = sheet;
      _row = row;
      _column = column;
    }

    /// <summary>
    /// The XlDVType of the data validation that covers the cell; throws where none does.
    /// </summary>
    public int Type {
      get {
        foreach (IDataValidation validation in _sheet.GetDataValidations()) {
          foreach (CellRangeAddress address in validation.Regions.CellRangeAddresses) {
            if (address.IsInRange(_row, _column)) {
              return validation.ValidationConstraint.GetValidationType();
            }
          }
        }
        throw new InvalidOperationException("No validation for this cell");
      }
    }
  }
}
