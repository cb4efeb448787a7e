using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using System.Globalization;
using System.Threading;

namespace Privivan.ExcelBooster
{
   /// <summary>
   /// Manage Excel workbook. Main class to use...
   /// </summary>
   public class Workbook : IDisposable
   {
      #region Private Members
      private Excel.Workbook    _workbook;
      private string            _fullName;
      private object            _currentWorksheetName;
      private Excel.Worksheet   _currentWorksheet;
      #endregion Private Members

      #region Constructors

      /// <summary>
      /// Represent one Excel workbook
      /// </summary>
      /// <remarks>
      /// When using this class, think to encapsulate
      /// it between a 'using (...) {}' code block
      /// or directly thourgh the destructor cal Close
      /// </remarks>
      public Workbook ()
      {
         _workbook = null;
      }

      #region IDisposable interface
      // Destructor
      ~ Workbook ()
      {
         // The finalizer and Dispose both call Close, which does nothing once the fields are null,
         // so calling both is harmless.
         Close();
      }

      /// <summary>
      /// Disposable interface
      /// </summary>
      public void Dispose()
      {
         Close();
      }
      #endregion IDisposable interface
      #endregion Constructors

      #region Public Methods

      /// <summary>
      /// Open the workbook
      /// </summary>
      /// <param name="fileName">
      /// File name to open
      /// </param>
      public void Open(string fileName)
      {
         if (_workbook != null)
            throw new InvalidOperationException("Workbook already open");

         // Open throws when a workbook is already loaded, so Reopen depends on Close having set
         // _workbook back to null first.
         _workbook = null;
         Excel.Workbooks workbooks = ExcelApp.Appl.Workbooks;
         // The workbook is always opened read-only. Changes are kept only through SaveAs, which
         // writes a copy.
         _workbook = workbooks.Open (
                          fileName
                        , Type.Missing   // UpdateLinks
                        , true           // ReadOnly
                        , Type.Missing   // Format
                        , Type.Missing   // Password
                        , Type.Missing   // write
                        , Type.Missing   // IgnoreReadOnly
                        , Type.Missing   // Origin
                        , Type.Missing   // Delimiter
                        , Type.Missing   // Editable
                        , Type.Missing   // Notify
                        , Type.Missing   // Converter
                        , Type.Missing   // AddToMru
                        );

         // The full path is kept so that Reopen can load the same file after Close has cleared the
         // workbook.
         _fullName = _workbook.FullName;
      }

      /// <summary>
      /// Save the workbook in another file.
      /// Doesn't modify the original one.
      /// </summary>
      /// <param name="fileName"></param>
      public void SaveAs(string fileName)
      {
         _workbook.SaveCopyAs(fileName);
      }

      /// <summary>
      /// Close and reopen the same file.
      /// Used for refresh purpose
      /// </summary>
      public void Reopen()
      {
         // The path is copied into a local first because Close sets _fullName to null.
         string fullName = _fullName;
         Close();
         Open(fullName);
      }

      /// <summary>
      /// Close the excel workbook...
      /// </summary>
      public void Close()
      {
         // The cached worksheet is released before the workbook it belongs to. Clearing the name
         // as well makes the next GetWorksheet fetch the sheet again.
         if (_currentWorksheet != null)
         {
            // Release worksheet
            try
            {
               System.Runtime.InteropServices.Marshal.ReleaseComObject (_currentWorksheet);
            }
            catch
            {
            }

            _currentWorksheetName = null;
            _currentWorksheet     = null;
         }

         if (_workbook != null)
         {
             try
             {
                // Passing false closes the workbook without saving it. A failure while closing or
                // releasing is swallowed so Close can also run from the finalizer and be called
                // more than once.
                _workbook.Close(false);
                // Release workbook
                System.Runtime.InteropServices.Marshal.ReleaseComObject (_workbook);
             }
             catch
             {
             }

            _workbook = null;
            _fullName = null;
         }
      }

      /// <summary>
      /// Get the list of all worksheets from the current opened workbook
      /// </summary>
      public IEnumerable<string> Sheets
      {
         get 
         {
            Excel.Sheets worksheets = _workbook.Worksheets;
            int count = worksheets.Count;
            List<string> sheets = new List<string>();
            for (int i = 0; i < count; i++)
            {
               // Worksheets is a 1-based COM collection, so loop index 0 maps to item 1.
               Excel.Worksheet ws = (Excel.Worksheet)worksheets[i+1];
               sheets.Add(ws.Name);
            }
            return sheets;
         }
      }

      /// <summary>
      /// Initialize a field with the correct components: Value, Formula, ...
      /// </summary>
      /// <param name="field"></param>
      public void LoadProperties(Field field)
      {
         Excel.Worksheet worksheet  = GetWorksheet (field.Worksheet);
         // Matrix.ColumnIndex result is shifted by one because Cells takes 1-based row and column
         // numbers.
         int             columnIndex= Matrix.ColumnIndex(field.ColumnIndex) + 1;

         // Field must represent one cell by definition (RoW is a number)
         Excel.Range range = (Excel.Range)worksheet.Cells[field.RowIndex, columnIndex];

         // Temporarily use the invariant culture for getting the value...
         Thread currentThread = Thread.CurrentThread;
         CultureInfo culture = currentThread.CurrentCulture;
         try
         {
            // Formula and Value2 are read under en-US so formulas and numbers come back in one
            // fixed format whatever the machine culture is; the finally block restores the
            // caller's culture even when a lookup throws.
            currentThread.CurrentCulture = new CultureInfo("en-US");

            // Try to get the value of the current cell...
            object value = range.Formula;
            field.Formula = value as string;

            // Here try to guess type from value...
            value = range.Value2;
            try
            {
               // An empty cell carries no value to test, so its data validation decides the type;
               // a cell with no validation counts as a number.
               if (value == null)
               {
                  if (range.Validation == null)
                  {
                     // Default value...
                     field.FieldType = typeof (double);
                     return;
                  }

                  // Use data validation
                  Excel.XlDVType validationType = Excel.XlDVType.xlValidateWholeNumber;
                  // Reading Validation.Type throws when the cell has no validation rule, so the
                  // default whole-number type is kept and the field ends up as double.
                  try
                  {
                     validationType = (Excel.XlDVType)range.Validation.Type;
                  }
                  catch
                  { }

                  if ( validationType == Excel.XlDVType.xlValidateDecimal
                    || validationType == Excel.XlDVType.xlValidateWholeNumber
                    )
                  {
                     field.FieldType = typeof (double);
                  }
                  else if (validationType == Excel.XlDVType.xlValidateList)
                  {
                     field.FieldType = typeof (string);
                  }
                  else
                     throw new NotImplementedException("Unhandled Validation Type " + validationType);
               }
               else
               {
                  // The result is discarded on purpose: the call only tests whether Value2
                  // converts to a number. If it throws, the outer catch makes the field a string.
                  Convert.ToDouble (value);
                  field.FieldType = typeof (double);
               }
            }
            catch
            {
               // Any failure here, including the NotImplementedException for other validation
               // types, makes the field a string.
               field.FieldType = typeof (string);
            }
         }
         finally
         {
            // Restore culture...
            currentThread.CurrentCulture = culture;
         }
      }

      /// <summary>
      /// Get the specified worksheet
      /// </summary>
      internal Excel.Worksheet GetWorksheet(object name)
      {
         // Names are compared as object references, not as string values, so an equal name held in
         // another string instance still fetches the sheet again. A lookup that fails leaves the
         // previously cached sheet and name in place.
         if (_currentWorksheet == null || _currentWorksheetName != name)
         {
            try
            {
               _currentWorksheet = (Excel.Worksheet)_workbook.Worksheets[name];
            }
            catch (Exception inner)
            {
               throw new InvalidOperationException (string.Format ("Error Opening Sheet '{0}'", name), inner);
            }
            _currentWorksheetName = name;
         }

         return _currentWorksheet;
      }

      /// <summary>
      /// Return the current rendering (.text) for the given cell
      /// </summary>
      public string GetText(Field field)
      {
         Excel.Worksheet worksheet  = GetWorksheet (field.Worksheet);
         int             columnIndex= Matrix.ColumnIndex(field.ColumnIndex) + 1;

         // Field must represent one cell by definition (RoW is a number)
         Excel.Range range = (Excel.Range)worksheet.Cells[field.RowIndex, columnIndex];

         string value = range.Text as string;

         return value;
      }

      /// <summary>
      /// Return *Excel* value (.Value2) for the given cell.
      /// The value may be different from the text that is 
      /// render depending on the CurrentCulture
      /// </summary>
      public object Value(Field field)
      {
         Excel.Worksheet worksheet  = GetWorksheet (field.Worksheet);
         int             columnIndex= Matrix.ColumnIndex (field.ColumnIndex) + 1;

         Excel.Range range = (Excel.Range)worksheet.Cells[field.RowIndex, columnIndex];

         object value = range.Value2;

         return value;
      }

      /// <summary>
      /// Get one name.
      /// </summary>
      /// <param name="worksheet"></param>
      /// <param name="name"></param>
      /// <returns></returns>
      public string GetNameField(string worksheet, string name)
      {
         Excel.Worksheet ws = GetWorksheet(worksheet);
         Excel.Name eName = GetNameField(ws, name);
         if (eName == null)
            return null;

         // Returns always US formatted data...
         Thread currentThread = Thread.CurrentThread;
         CultureInfo previousCulture = currentThread.CurrentCulture;
         try
         {
            // Named values are always returned in en-US format, whatever the caller's culture is.
            currentThread.CurrentCulture = new CultureInfo ("en-US");
            return eName.Value;
         }
         finally
         {
            currentThread.CurrentCulture = previousCulture;
         }
      }

      /// <summary>
      /// internal...
      /// </summary>
      private Excel.Name GetNameField(Excel.Worksheet ws, string name)
      {
         // Names scoped to the sheet are searched before names scoped to the workbook, so a
         // sheet-level name hides a workbook-level name with the same text. The first match wins,
         // and null means the name was found at neither level.
         foreach (Excel.Name eName in ws.Names)
         {
            if (eName.Name == name)
               return eName;
         }

         // Montre des noms plus larges...
         foreach (Excel.Name eName in _workbook.Names)
         {
            if (eName.Name == name)
               return eName;
         }

         return null;
      }

      /// <summary>
      /// Get the used range of the given worksheet.
      /// It represents the dimensions of the worksheet
      /// </summary>
      public void GetDimension(string worksheet, out int rows, out int columns)
      {
         Excel.Worksheet ws = GetWorksheet(worksheet);
         // UsedRange counts rows and columns from the first used cell, so its start is added to
         // give the last used row and column counted from A1. For example, data in B3:D10 gives
         // 10 rows and 4 columns.
         rows    = ws.UsedRange.Row + ws.UsedRange.Rows.Count - 1;
         columns = ws.UsedRange.Column + ws.UsedRange.Columns.Count - 1;
      }

      /// <summary>
      /// Get the serie denoted by its title (for the chart) and its name
      /// </summary>
      public Serie GetSerie(string worksheet, string title, string serie)
      {
         Excel.Worksheet ws = GetWorksheet (worksheet);
         Excel.ChartObjects charts = (Excel.ChartObjects)ws.ChartObjects(Type.Missing);
         int cChartObj = charts.Count;
         // ChartObjects and SeriesCollection are both 1-based, so the loops run from 1 up to and
         // including Count.
         for (int iChartObj = 1; iChartObj <= cChartObj; ++iChartObj)
         {
            Excel.ChartObject chart = (Excel.ChartObject)charts.Item(iChartObj);
            Excel.Chart       xlChart = chart.Chart;
            // Charts that have no title can never match the requested title, so they are skipped.
            if (!xlChart.HasTitle) continue;

            // Exact title matching...
            if (!xlChart.ChartTitle.Text.Equals(title, StringComparison.InvariantCultureIgnoreCase))
               continue;

            Excel.SeriesCollection series = (Excel.SeriesCollection)xlChart.SeriesCollection(Type.Missing);
            int cSerie = series.Count;
            for (int iSerie = 1; iSerie <= cSerie; ++iSerie)
            {
               Excel.Series sName = series.Item(iSerie);

               // Exact name matching!
               if (!sName.Name.Equals(serie, StringComparison.InvariantCulture))
                  continue;

               // Got it...
               Serie xlSerie = new Serie (this, sName);
               return xlSerie;
            }
         }

         // Null means no titled chart on this sheet has a series with that name.
         return null;
      }

      /// <summary>
      /// Set the given fields with the list of values...
      /// </summary>
      public void SetData<T>(Field startField, Field endField, IList<T> data)
      {
         // endField is not checked for null here; Range receives it exactly as it was passed.
         if (startField == null)
            throw new ArgumentNullException ("startField");
         if (data == null)
            throw new ArgumentNullException ("data");

         Range range = new Range (this, startField, endField);
         range.SetData(data);
      }

      #endregion Public Methods
   }
}
