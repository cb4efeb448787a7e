// Stands in for Excel's interop (Microsoft.Office.Interop.Excel): a worksheet held by NPOI.
using System;
using System.Collections.Generic;
using NPOI.SS;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Microsoft.Office.Interop.Excel {
  public class Worksheet {
    private readonly Workbook _workbook;
    private readonly ISheet _sheet;

    internal Worksheet(Workbook workbook, ISheet sheet) {
      _workbook = workbook;
      _sheet = sheet;
    }

    public string Name {
      get {
        return _sheet.SheetName;
      }
    }

    /// <summary>
    /// All cells of the sheet; Cells[row, column] takes 1-based numbers.
    /// </summary>
    public Range Cells {
      get {
        SpreadsheetVersion version = _workbook.Book.SpreadsheetVersion;
        return new Range(this, 0, 0, version.LastRowIndex, version.LastColumnIndex);
      }
    }

    /// <summary>
    /// Range["B2", "D5"] gives the block between the two cells.
    /// </summary>
    public Range Range {
      get {
        return Cells;
      }
    }

    /// <summary>
    /// From the first to the last cell that holds anything; A1 for an empty sheet.
    /// </summary>
    public Range UsedRange {
      get {
        int firstRow = -1;
        int lastRow = 0;
        int firstColumn = int.MaxValue;
        int lastColumn = 0;
        for (int r = _sheet.FirstRowNum; r <= _sheet.LastRowNum; r++) {
          IRow row = _sheet.GetRow(r);
          if (row == null || row.LastCellNum <= 0) {
            continue;
          }
          if (firstRow < 0) {
            firstRow = r;
          }
          lastRow = r;
          firstColumn = Math.Min(firstColumn, row.FirstCellNum);
          lastColumn = Math.Max(lastColumn, row.LastCellNum - 1);
        }
        if (firstRow < 0) {
          return new Range(this, 0, 0, 0, 0);
        }
        return new Range(this, firstRow, firstColumn, lastRow, lastColumn);
      }
    }

    /// <summary>
    /// The names scoped to this sheet, under their plain name.
    /// </summary>
    public List<Name> Names {
      get {
        return _workbook.GetNames(_workbook.Book.GetSheetIndex(_sheet));
      }
    }

    /// <summary>
    /// The charts drawn on the sheet (NPOI keeps charts of .xlsx files only).
    /// </summary>
    public object ChartObjects(object index) {
      var charts = new List<ChartObject>();
      XSSFDrawing drawing = _sheet.DrawingPatriarch as XSSFDrawing;
      if (drawing != null) {
        foreach (XSSFChart chart in drawing.GetCharts()) {
          charts.Add(new ChartObject(new Chart(chart)));
        }
      }
      return new ChartObjects(charts);
    }

    internal Workbook Workbook {
      get {
        return _workbook;
      }
    }

    internal ISheet Sheet {
      get {
        return _sheet;
      }
    }
  }
}
