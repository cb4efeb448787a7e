/*
 * Holds one process-wide Excel application over COM, created on the first use of Appl. It also
 * caches the list separator read from Excel's international settings. Dispose quits Excel and
 * releases the COM object. Because _default stays set, the next Appl access after disposing it
 * starts a new Excel instance.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Runtime.InteropServices;

namespace Privivan.ExcelBooster {
  public class ExcelApp : IDisposable {

    #region static public Properties
    public static ApplicationClass Appl {
      get {
        if (_default == null) {
          _default = new ExcelApp();
        }
        return _default.ApplicationClass;
      }
    }

    [Obsolete("Make sure field properties were loaded with same regional settings")]
    public static string ListSeparator {
      get {
        if (_listSeparator == null) {
          // Read once and kept for the life of the process, even across a Dispose and a new Excel
          // instance.
          _listSeparator = (string) Appl.International[XlApplicationInternational.xlListSeparator];
        }
        return _listSeparator;
      }
    }
    #endregion

    #region IDisposable Member
    public void Dispose() {
      if (_appl != null) {
        //
        // make sure Excel will be killed
        //
        _appl.Application.Quit();
        _appl.Quit();
        try {
          Marshal.ReleaseComObject(_appl);
        }
        catch {
        }

        _appl = null;
      }
    }
    #endregion
    #region Fields
    private static ExcelApp _default;
    private ApplicationClass _appl;
    private static string _listSeparator;
    #endregion

    #region private Properties
    private ApplicationClass ApplicationClass {
      get {
        if (_appl == null) {
          _appl = new ApplicationClass();
        }
        return _appl;
      }
    }
    #endregion
  }
}
