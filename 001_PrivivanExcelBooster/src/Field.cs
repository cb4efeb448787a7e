/*
 * Parses and represents one cell address made of a worksheet, column letters and a 1-based row.
 * Create and TryParse split an expression such as 'Sheet 1'!$B$12 into these parts, filling in a
 * default worksheet when none is given; Range builds on them. Besides the address, a field carries
 * settable type, formula and parsed-expression data. Fields order by row, then column, then
 * worksheet.
 */
using System;

namespace Privivan.ExcelBooster
{
  public class Field: IComparable<Field>
  {
    #region Fields
    private String _worksheet;
    private Int32 _rowIndex;
    private String _colIndex;
    private Boolean _allowSet;
    private Type _fieldType;
    private String _formula;
    private String _parsedExpression;
    #endregion

    #region static Methods
    public static Boolean TryParse(String defaultWorksheet, String expression, out Field field)
    {
      field = Create(defaultWorksheet, expression, false);
      return field != null;
    }

    public static Field Create(String defaultWorksheet, String expression)
    {
      return Create(defaultWorksheet, expression, true);
    }

    internal static Field Create(String defaultWorksheet, String expression, Boolean throwError)
    {
      // Scans back over trailing digits to find the row: 'Sheet 1'!$B$12 gives 12 and leaves
      // 'Sheet 1'!$B$ for the sheet and column. With no trailing digits the row parse fails, and
      // null is returned even when throwError is true.
      var len = expression.Length;
      var nDigits = len - 1;
      while (nDigits >= 0 && Char.IsNumber(expression[nDigits]))
      {
        nDigits--;
      }
      int index;
      if (!Int32.TryParse(expression.Substring(nDigits + 1), out index))
      {
        return null;
      }
      var sheetSplit = expression.Substring(0, nDigits + 1).Split('!');
      String column = null;
      String worksheet = null;
      // With no '!' the default worksheet is used; a null default is then rejected by the check
      // below.
      if (sheetSplit.Length == 1)
      {
        worksheet = defaultWorksheet;
        column = sheetSplit[0].Trim('$'); 
      }
      else if (sheetSplit.Length == 2)
      {
        // Quotes around the sheet name and the $ marks of absolute addresses are stripped. More
        // than one '!' leaves column null, which is rejected.
        worksheet = sheetSplit[0].Trim('\'');
        column = sheetSplit[1].Trim('$');
      }
      Int32 colIndex;
      // The column must consist of uppercase letters only, so a lowercase b12 is rejected.
      if (String.IsNullOrEmpty(column) || String.IsNullOrEmpty(worksheet) || !Matrix.TryGetColumnIndex(column, out colIndex))
      {
        if (throwError)
        {
          throw new NotImplementedException("unhandled expression " + expression);
        }
        return null;
      }
      var result = new Field(worksheet, index, column);
      return result;
    }
    #endregion

    public Field(String worksheet, Int32 rowIndex, String columnIndex)
    {
      _worksheet = worksheet;
      _rowIndex = rowIndex;
      _colIndex = columnIndex;
      _allowSet = false;
    }
    #region Properties
    public String Worksheet
    {
      get
      {
        return _worksheet;
      }
    }

    public Int32 RowIndex
    {
      get
      {
        return _rowIndex;
      }
    }

    public String ColumnIndex
    {
      get
      {
        return _colIndex;
      }
    }

    public Type FieldType
    {
      get
      {
        return _fieldType;
      }
      set
      {
        _fieldType = value;
      }
    }
    
    public Boolean AllowSet
    {
      get
      {
        return _allowSet;
      }
      set
      {
        _allowSet = value;
      }
    }

    public String Formula
    {
      get
      {
        return _formula;
      }
      set
      {
        _formula = value;
      }
    }

    public String ParsedExpression
    {
      get
      {
        return _parsedExpression;
      }
      set
      {
        _parsedExpression = value;
      }
    }
    #endregion

    public override String ToString()
    {
      return String.Format("{0}!{1}{2}", Worksheet, ColumnIndex, RowIndex);
    }

    public String ToShortString()
    {
      return String.Format("{0}{1}", ColumnIndex, RowIndex);
    }

    /// <summary>
    /// Column letters compare as plain strings, so within one row AA sorts before B.
    /// </summary>
    public Int32 CompareTo(Field other)
    {
      int result = RowIndex.CompareTo(other.RowIndex);
      if (result != 0)
      {
        return result;
      }
      result = ColumnIndex.CompareTo(other.ColumnIndex);
      if (result != 0)
      {
        return result;
      }
      result = Worksheet.CompareTo(other.Worksheet);
      if (result != 0)
      {
        return result;
      }
      return result;
    }
  }
}
