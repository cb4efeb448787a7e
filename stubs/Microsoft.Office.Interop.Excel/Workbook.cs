// Stands in for Excel's interop (Microsoft.Office.Interop.Excel): a workbook held by NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel {
  public class Workbook {
    private readonly string _fullName;
    private IWorkbook _book;
    private IFormulaEvaluator _evaluator;

    internal Workbook(string fullName, IWorkbook book) {
      _fullName = fullName;
      _book = book;
      _evaluator = book.GetCreationHelper().CreateFormulaEvaluator();
    }

    public string FullName {
      get {
        return _fullName;
      }
    }

    public Sheets Worksheets {
      get {
        return new Sheets(this);
      }
    }

    /// <summary>
    /// The names scoped to the workbook.
    /// </summary>
    public List<Name> Names {
      get {
        return GetNames(-1);
      }
    }

    internal IWorkbook Book {
      get {
        return _book;
      }
    }

    internal IFormulaEvaluator Evaluator {
      get {
        return _evaluator;
      }
    }

    internal List<Name> GetNames(int sheetIndex) {
      var result = new List<Name>();
      foreach (IName name in _book.GetAllNames()) {
        if (name.SheetIndex == sheetIndex) {
          result.Add(new NameClass(name.NameName, "=" + name.RefersToFormula));
        }
      }
      return result;
    }

    /// <summary>
    /// Writes a copy in the workbook's own format, formulas recalculated.
    /// </summary>
    public void SaveCopyAs(string filename) {
      _evaluator.EvaluateAll();
      using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write)) {
        _book.Write(stream, true);
      }
    }

    public void Close(bool saveChanges) {
      _book.Close();
      _book = null;
      _evaluator = null;
    }
  }

  public class Sheets {
    private readonly Workbook _workbook;

    internal Sheets(Workbook workbook) {
      _workbook = workbook;
    }

    public int Count {
      get {
        return _workbook.Book.NumberOfSheets;
      }
    }

    /// <summary>
    /// A 1-based index or a sheet name.
    /// </summary>
    public object this[object index] {
      get {
        ISheet sheet = index is int ? _workbook.Book.GetSheetAt((int) index - 1) : _workbook.Book.GetSheet((string) index);
        if (sheet == null) {
          throw new ArgumentException("No worksheet " + index);
        }
        return new Worksheet(_workbook, sheet);
      }
    }
  }

  /// <summary>
  /// A defined name; an interface as in the interop, since a class may not hold a member of its own name.
  /// </summary>
  public interface Name {
    string Name { get; }

    string Value { get; }
  }

  internal class NameClass : Name {
    private readonly string _name;
    private readonly string _value;

    internal NameClass(string name, string value) {
      _name = name;
      _value = value;
    }

    public string Name {
      get {
        return _name;
      }
    }

    public string Value {
      get {
        return _value;
      }
    }
  }
}
