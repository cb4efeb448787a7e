// Stands in for Excel's interop (Microsoft.Office.Interop.Excel): there is no Excel and no COM here,
// so workbooks are read and written through NPOI. Only the members this project calls are present.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel {
  public enum XlApplicationInternational {
    xlListSeparator = 5
  }

  public enum XlDVType {
    xlValidateInputOnly = 0,
    xlValidateWholeNumber = 1,
    xlValidateDecimal = 2,
    xlValidateList = 3,
    xlValidateDate = 4,
    xlValidateTime = 5,
    xlValidateTextLength = 6,
    xlValidateCustom = 7
  }

  /// <summary>
  /// The application: opens workbooks; the regional settings are those of the current culture.
  /// </summary>
  public class ApplicationClass {
    private readonly Workbooks _workbooks = new Workbooks();

    public ApplicationClass Application {
      get {
        return this;
      }
    }

    public Workbooks Workbooks {
      get {
        return _workbooks;
      }
    }

    public Dictionary<XlApplicationInternational, object> International {
      get {
        var result = new Dictionary<XlApplicationInternational, object>();
        result.Add(XlApplicationInternational.xlListSeparator, CultureInfo.CurrentCulture.TextInfo.ListSeparator);
        return result;
      }
    }

    /// <summary>
    /// Workbooks live in memory only, so there is no process to end.
    /// </summary>
    public void Quit() {
    }
  }

  public class Workbooks {
    /// <summary>
    /// Loads the file (.xls or .xlsx); the file itself is never written, whatever the options.
    /// </summary>
    public Workbook Open(string filename, object updateLinks, object readOnly, object format, object password,
      object writeResPassword, object ignoreReadOnlyRecommended, object origin, object delimiter, object editable,
      object notify, object converter, object addToMru) {
      string fullName = Path.GetFullPath(filename);
      using (var stream = new FileStream(fullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
        return new Workbook(fullName, WorkbookFactory.Create(stream));
      }
    }
  }
}
