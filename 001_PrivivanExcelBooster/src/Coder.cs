/*
 * Translates a workbook's formulas into C# source for a class derived from BoostedBase and
 * compiles it in memory, so that chosen output cells can be computed from input cells without the
 * workbook. CreateCode first walks every formula reachable from the output and input fields with
 * GetProperties. That step parses each formula through Parse, GetNextOperand, GetExpression and
 * GetFunction, records every referenced cell in _properties under its getter name and gives
 * worksheets short names in _wsNames along the way. Only after this collection does it emit cache
 * fields, overrides, one lazily cached getter per cell and a setter per input cell. _workbook,
 * _wsNames and _properties are per-run state reset by each CreateCode call, so one instance must
 * not generate two classes at the same time.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace Privivan.ExcelBooster
{
  /// <summary>
  /// In generated code every cell is known by the name from GetCellName, and that name is also the
  /// key of _properties, so two Field objects for the same sheet and cell count as one property.
  /// </summary>
  public class Coder
  {
    #region private fields

    /// <summary>
    /// Name of the parameter of the generated Clear method
    /// </summary>
    private const string ClearPropertyName = "includeInitFields";

    /// <summary>
    /// Microsoft workbook
    /// </summary>
    private Workbook _workbook;

    /// <summary>
    /// Worksheet names dictionary
    /// </summary>
    private Dictionary<string, string> _wsNames;

    /// <summary>
    /// Dictionary with properties (used as a SortedList, but with functions combining key and dictionary)
    /// </summary>
    private SortedList<string, Field> _properties;

    #endregion private fields

    /// <summary>
    /// Creates a .NET assembly from a Microsoft workbook consisting of input and output cells.
    /// </summary>
    /// <param name="workbook"></param>
    /// <param name="inputFields"></param>
    /// <param name="outputFields"></param>
    /// <returns></returns>
    public Type Create(Workbook workbook, IList<Field> inputFields, IList<Field> outputFields)
    {
      // The compiled type is looked up by joining these two values, so the result is the type
      // Privivan.ExcelBooster.Boosted in the new assembly.
      string @namespace = "Privivan.ExcelBooster";
      string className = "Boosted";
      string code = CreateCode(@namespace, className, workbook, inputFields, outputFields);
      Assembly assembly = CreateAssembly(code);
      return assembly.GetType(@namespace + "." + className);
    }

    /// <summary>
    /// Creates .NET assembly by compiling the code string
    /// </summary>
    /// <param name="code"></param>
    /// <returns></returns>
    private static Assembly CreateAssembly(string code)
    {
      CompilerResults results;
      CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp");
      CompilerParameters options = new CompilerParameters();
      // This is the only explicit reference. It lets the generated code resolve BoostedBase and
      // the other types of this library that it names; the generated usings need only the core
      // library.
      options.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);
      // GenerateInMemory keeps the compiled assembly loaded in the current process with no output
      // file to manage; it is reached through CompiledAssembly below.
      options.GenerateInMemory = true;
      results = provider.CompileAssemblyFromSource(options, code);
      // The provider is disposed right after compiling because only the results object is needed
      // from here on.
      provider.Dispose();
      if (results.Errors.Count > 0)
      {
        // Every compiler message is joined into one exception text, each with its line number in
        // the generated source, so it can be matched against the text returned by CreateCode.
        StringBuilder messages = new StringBuilder();
        foreach (CompilerError error in results.Errors)
        {
          messages.AppendFormat("Line number {0}: {1};", error.Line, error.ErrorText);
          messages.AppendLine();
          messages.AppendLine();
        }
        throw new InvalidOperationException(messages.ToString());
      }
      else
        return results.CompiledAssembly;
    }

    /// <summary>
    /// Creates the C# code for a workbook
    /// </summary>
    /// <param name="namespaceName"></param>
    /// <param name="className"></param>
    /// <param name="workbook"></param>
    /// <param name="inputFields"></param>
    /// <param name="outputFields"></param>
    /// <returns></returns>
    public string CreateCode(string namespaceName, string className, Workbook workbook, IList<Field> inputFields, IList<Field> outputFields)
    {
      StringBuilder code = new StringBuilder();

      // Clear data
      _workbook = workbook;
      // Fresh dictionaries for every run, so short sheet names restart at Ws0 and no cell from an
      // earlier workbook ends up in this class.
      _wsNames = new Dictionary<string, string>();
      // Sorted by getter name, so cache fields, getters and setters come out in a fixed string
      // order (for example Ws0_A10 before Ws0_A2), whatever order the formulas were visited in.
      _properties = new SortedList<string, Field>();

      // collect global variables
      foreach (Field field in outputFields)
      {
        // Outputs are collected first and recursively, so every cell they depend on is already in
        // _properties before any input is looked at.
        GetProperties(workbook, field, true);
      }
      if (inputFields != null)
      {
        foreach (Field field in inputFields)
        {
          // Inputs are collected too; an input already reached as a dependency of an output is
          // found by name and is not loaded again.
          GetProperties(workbook, field, true);
        }
        foreach (Field field in inputFields)
        {
          // AllowSet is set on the instance stored in _properties rather than on the loop
          // variable, because an earlier pass may have stored a different Field object for the
          // same cell. AllowSet later decides which cells get setters, registered set methods and
          // clearing as inputs.
          string get = GetGetPropertyName(field);
          Field property = _properties[get];
          property.AllowSet = true;
        }
      }

      // Create class
      code.AppendLine("using System;");
      code.AppendLine("using System.Collections.Generic;");
      code.AppendLine();
      code.AppendLine("namespace " + namespaceName);
      code.AppendLine("{");
      // The generated class is partial and derives from BoostedBase; the overrides emitted below
      // are CreateWorksheets, Clear, InitValueList and Run, and typeof here prints the full type
      // name.
      code.AppendFormat("public partial class {0} : {1}", className, typeof(BoostedBase));
      code.AppendLine();
      code.AppendLine("{");
      code.AppendLine("#region Designer generated code");

      // Create worksheet info
      AppendWorksheetInfo(code);

      // Private member variables
      AppendMembers(code);

      // CreateWorksheets, InitValueList, and Clear overrides
      AppendOverrides(code, inputFields, outputFields);

      // Declare functions to access private members
      foreach (Field property in _properties.Values)
      {
        // One getter per collected cell, plus a setter for each input cell; these are the methods
        // that the emitted CreateWorksheets registers and Run calls.
        AppendProperty(code, property);
      }
      code.AppendLine("#endregion Designer generated code");
      code.AppendLine("}");
      code.AppendLine("}");

      // Clear temporary variables
      _workbook = null;

      // Only _workbook is released; _wsNames and _properties keep this run's content until the
      // next CreateCode call resets them.
      return code.ToString();
    }

    /// <summary>
    /// Appends a comment listing the worksheets.
    /// </summary>
    /// <param name="code"></param>
    private void AppendWorksheetInfo(StringBuilder code)
    {
      code.AppendLine("// Worksheets");
      foreach (KeyValuePair<string, string> entry in _wsNames)
      {
        // Prints each short name right-aligned in six characters next to the full sheet name as a
        // C# literal, so that names like Ws0_B3 in the generated code can be traced back to their
        // sheet.
        code.AppendFormat("// {0,6}: {1}", entry.Value, ToLiteral(entry.Key));
        code.AppendLine();
      }
    }

    /// <summary>
    /// Appends the private member variables
    /// </summary>
    /// <param name="code"></param>
    private void AppendMembers(StringBuilder code)
    {
      // One private cache field per collected cell, named by GetMemberName.
      foreach (Field field in _properties.Values)
      {
        string memberName = GetMemberName(field);
        string typeName = field.FieldType.ToString();
        // Value types are made nullable so that null can mean not yet computed; a double cell
        // gives a field such as private System.Double? _ws0_B3; while string fields can already
        // hold null.
        if (field.FieldType.IsValueType)
        {
          typeName += "?"; // nullable
        }
        code.AppendFormat("  private {0} {1};", typeName, memberName);
        code.AppendLine();
      }
    }

    /// <summary>
    /// Appends some overrides
    /// </summary>
    /// <param name="code"></param>
    private void AppendOverrides(StringBuilder code, IList<Field> inputFields, IList<Field> outputFields)
    {
      code.AppendLine();
      code.AppendLine("    #region overrides");
      AppendCreateWorksheets(code);
      AppendClear(code);
      AppendInitValueList(code, inputFields);
      AppendRun(code, outputFields);
      code.AppendLine();
      code.AppendLine("    #endregion overrides");
    }

    /// <summary>
    /// Appends createworksheets method
    /// </summary>
    /// <param name="code"></param>
    private void AppendCreateWorksheets(StringBuilder code)
    {
      code.AppendLine();
      // Each sheet gets a Matrix sized by the workbook's row and column count for it, keyed by the
      // full sheet name written as a literal.
      code.AppendLine("  protected override Dictionary<string, Matrix> CreateWorksheets()");
      code.AppendLine("  {");
      code.AppendLine("    Dictionary<string, Matrix> wsList = new Dictionary<string, Matrix>();");
      // Add worksheets
      foreach (string worksheet in _wsNames.Keys)
      {
        int nRow, nColumn;
        _workbook.GetDimension(worksheet, out nRow, out nColumn);
        code.AppendFormat("    wsList.Add({0}, new Matrix({1}, {2}));", ToLiteral(worksheet), nRow, nColumn);
        code.AppendLine();
      }

      // Get value methods for properties
      code.AppendLine();
      // For each cell, the emitted code fetches the cell's sheet Matrix and passes it the
      // generated getter, and for input cells also the setter, as method groups.
      code.AppendLine("    Matrix matrix;");
      foreach (Field field in _properties.Values)
      {
        string worksheet = field.Worksheet;
        string getMethod = GetGetPropertyName(field);
        string setMethod = GetSetPropertyName(field);

        // Maps the Matrix registration method to the generated method name; each key is added at
        // most once per cell, so a Dictionary is enough.
        Dictionary<string, string> requiredFunctions = new Dictionary<string, string>();
        if (field.FieldType == typeof(double))
        {
          requiredFunctions.Add("SetGetDoubleMethod", getMethod);
          if (field.AllowSet)
          {
            requiredFunctions.Add("SetSetDoubleMethod", setMethod);
          }
        }
        else if (field.FieldType == typeof(string))
        {
          requiredFunctions.Add("SetGetStringMethod", getMethod);
          if (field.AllowSet)
          {
            requiredFunctions.Add("SetSetStringMethod", setMethod);
          }
        }
        else 
        {
          // Only double and string cells can be generated; any other FieldType ends the whole
          // generation.
          throw new InvalidOperationException("Unhandled type " + field.FieldType);
        }
        code.AppendFormat("    matrix = wsList[{0}];", ToLiteral(worksheet));
        code.AppendLine();
        foreach (KeyValuePair<string, string> function in requiredFunctions)
        {
          string setMethodName = function.Key;
          string methodName = function.Value;

          // The column index is written inside quotes and the row as is, so a double input cell
          // gives a line such as matrix.SetSetDoubleMethod("B",3, SetWs0_B3); with values that
          // depend on the Field.
          code.AppendFormat("    matrix.{0}(\"{1}\",{2}, {3});", setMethodName, field.ColumnIndex, field.RowIndex, methodName);
          code.AppendLine();
        }
      }
      code.AppendLine("    return wsList;");
      code.AppendLine("  }");
    }

    /// <summary>
    /// Appends clear method
    /// </summary>
    /// <param name="code"></param>
    private void AppendClear(StringBuilder code)
    {
      code.AppendLine();
      // The emitted Clear sets cache fields back to null, so the next getter call recomputes them.
      // Because a getter evaluates its parsed formula whenever its field is null, a cleared input
      // cell falls back to the workbook content it was generated from.
      code.AppendFormat("  public override void Clear(bool {0})", ClearPropertyName);
      code.AppendLine();
      code.AppendLine("  {");
      // Clear all input fields
      code.AppendFormat("    if ({0})", ClearPropertyName);
      code.AppendLine();
      code.AppendLine("    {");
      // Input cells, the ones with setters, are reset only when the caller passes true, so values
      // given through setters or InitValueList survive an ordinary recalculation.
      foreach (Field field in _properties.Values)
      {
        if (field.AllowSet)
        {
          code.AppendFormat("      {0} = null;", GetMemberName(field));
          code.AppendLine();
        }
      }
      code.AppendLine("    }");
      code.AppendLine();
      // Clear all output fields
      foreach (Field field in _properties.Values)
      {
        // Cells without setters are always reset, since their cached values may depend on inputs
        // that have changed.
        if (!field.AllowSet)
        {
          code.AppendFormat("    {0} = null;", GetMemberName(field));
          code.AppendLine();
        }
      }
      code.AppendLine("  }");
    }

    /// <summary>
    /// Appends method for initializing input values
    /// </summary>
    /// <param name="code"></param>
    /// <param name="inputFields"></param>
    private void AppendInitValueList(StringBuilder code, IList<Field> inputFields)
    {
      // The expected count is fixed when the code is generated. The emitted method compares the
      // runtime count against it, so with two inputs a call with three values throws Expected 2
      // values, got 3. A null list counts as zero values.
      int nInput = 0;
      if (inputFields != null)
      {
        nInput = inputFields.Count;
      }

      code.AppendLine();
      code.AppendLine("  public override void InitValueList(IList<object> values)");
      code.AppendLine("  {");
      code.AppendLine("    int nInput = 0;");
      code.AppendLine("    if (values != null)");
      code.AppendLine("    { nInput = values.Count; }");
      code.AppendFormat("    if (nInput != {0})", nInput);
      code.AppendLine();
      code.AppendLine("    {");
      code.AppendFormat("     throw new InvalidOperationException(\"Expected {0} values, got \" + nInput);", nInput);
      code.AppendLine();
      code.AppendLine("    }");
      // With no inputs expected, a null or empty list returns here without any assignment.
      code.AppendLine("    if (nInput == 0)");
      code.AppendLine("    { return; }");
      code.AppendLine();
      // Create code to pick up values and convert them to proper type
      for (int i = 0; i < nInput; i++)
      {
        code.AppendLine("    try {");
        // Values are assigned by position in the order of inputFields. The Field is fetched again
        // from _properties because the stored instance is the one LoadProperties filled in,
        // including its FieldType.
        Field field = inputFields[i];
        field = _properties[GetGetPropertyName(field)];
        string memberName = GetMemberName(field);
        Type type = field.FieldType;
        if (type == typeof(double))
        {
          code.AppendFormat("    {0} = Convert.ToDouble(values[{1}]);", memberName, i);
        }
        else if (type == typeof(string))
        {
          // Text values go through ToString, and a null value becomes the empty string.
          code.AppendFormat("    {0} = values[{1}] != null ? values[{1}].ToString() : \"\";", memberName, i);
        }
        else
        {
          throw new InvalidProgramException("Unhandled type " + type);
        }
        code.AppendLine("}");
        string variable = "exp";
        // Each assignment has its own try/catch, so a failed conversion is rethrown as
        // ArgumentException naming the field by its ToString text and the bad value, with the
        // original exception kept as inner exception.
        code.AppendFormat("catch ({0} {1})", typeof(Exception).FullName, variable);
        code.AppendLine();
        code.AppendLine("{");
        code.Append("  string msg = string.Format(\"Invalid value for {0}: {1}\",");
        code.AppendFormat("{0}, values[{1}]);", ToLiteral(field.ToString()), i);
        code.AppendLine();
        code.AppendFormat("  throw new {0}(msg, {1});", typeof(ArgumentException), variable);
        code.AppendLine("}");
      }
      code.AppendLine("  }");
    }

    /// <summary>
    /// Appends the Run method
    /// </summary>
    /// <param name="code"></param>
    /// <param name="outputFields"></param>
    private void AppendRun(StringBuilder code, IList<Field> outputFields)
    {
      int nOutput = 0;
      if (outputFields != null)
      {
        nOutput = outputFields.Count;
      }

      code.AppendLine();
      code.AppendLine("  public override IList<object> Run()");
      code.AppendLine("  {");
      code.AppendLine("    List<object> result = new List<object>();");
      // Create code to return results
      for (int i = 0; i < nOutput; i++)
      {
        // Results are produced by the getters in the order of outputFields, so the list returned
        // by the generated Run lines up with that list. Each getter computes its cell and the
        // cells it needs on demand and reuses values already cached.
        Field field = outputFields[i];
        string getter = GetGetPropertyName(field);
        code.AppendFormat("    result.Add({0}());", getter);
        code.AppendLine();
      }
      code.AppendLine();
      code.AppendLine("    return result;");
      code.AppendLine("  }");
    }

    /// <summary>
    /// Appends an auto-property
    /// </summary>
    /// <param name="code"></param>
    /// <param name="field"></param>
    private void AppendProperty(StringBuilder code, Field field)
    {
      AppendGetProperty(code, field);
      // Setters exist only for input cells, so cells that are only computed cannot be overwritten
      // from outside.
      if (field.AllowSet)
      {
        AppendSetProperty(code, field);
      }
    }

    /// <summary>
    /// Appends get autoproperty
    /// </summary>
    /// <param name="code"></param>
    /// <param name="field"></param>
    private void AppendGetProperty(StringBuilder code, Field field)
    {
      string getProperty = GetGetPropertyName(field);
      string memberName = GetMemberName(field);
      code.AppendLine();
      code.AppendFormat("  public {0} {1}()", field.FieldType, getProperty);
      code.AppendLine();
      code.AppendLine("  {");
      code.AppendFormat("    if ({0} == null)", memberName);
      code.AppendLine();
      code.AppendLine("    {");
      // The parsed formula is evaluated only while the cache field is null. For a formula =A1*2 on
      // the first sheet this emits _ws0_B3 = Ws0_A1()*2; and later calls return the cached value.
      code.AppendFormat("      {0} = {1};", memberName, field.ParsedExpression);
      code.AppendLine();
      code.AppendLine("    }");
      // Value-type fields are nullable, so the getter unwraps them with .Value; after the
      // assignment above the field is no longer null.
      if (field.FieldType.IsValueType)
      {
        code.AppendFormat("    return {0}.Value;", memberName);
        code.AppendLine();
      }
      else
      {
        code.AppendFormat("    return {0};", memberName);
        code.AppendLine();
      }
      code.AppendLine("  }");
    }

    /// <summary>
    /// Appends set autoproperty
    /// </summary>
    /// <param name="code"></param>
    /// <param name="field"></param>
    private void AppendSetProperty(StringBuilder code, Field field)
    {
      string setProperty = GetSetPropertyName(field);
      // The parameter uses the cell's declared type, so a double input gives public void
      // SetWs0_A1(System.Double value), and assigning it to the nullable field wraps it
      // implicitly.
      setProperty = string.Format("{0}({1} value)", setProperty, field.FieldType);
      string memberName = GetMemberName(field);
      code.AppendFormat("  public void {0}", setProperty);
      code.AppendLine();
      code.AppendLine("  {");
      // The setter changes only its own cache field; cells computed from it keep their cached
      // values until Clear resets them.
      code.AppendFormat("    {0} = value;", memberName);
      code.AppendLine();
      code.AppendLine("  }");
    }

    #region Member utils

    /// <summary>
    /// Collects the properties needed for the field
    /// </summary>
    /// <param name="workbook"></param>
    /// <param name="field"></param>
    /// <param name="recursive"></param>
    private void GetProperties(Workbook workbook, Field field, bool recursive)
    {
      // The getter name is the key, so each cell is loaded and parsed at most once per run,
      // however many formulas refer to it.
      string getProperty = GetGetPropertyName(field);

      Field exists;
      if (_properties.TryGetValue(getProperty, out exists))
        return;
      List<Field> rangeVars = null;

      // Load current content with formula
      workbook.LoadProperties(field);

      // Load the formula
      string expression = field.Formula;
      StringBuilder parsed;
      try
      {
        // Double cells always go through Parse, which returns a plain constant unchanged and turns
        // an empty cell into 0.
        if (field.FieldType == typeof(double))
        {
          parsed = Parse(expression, field.Worksheet, ref rangeVars);
        }
        else
        {
          // String cells are parsed only when they hold a formula. Otherwise their text becomes a
          // C# string literal, so Total becomes "Total" in the generated getter.
          if (expression.StartsWith("="))
          {
            parsed = Parse(expression, field.Worksheet, ref rangeVars);
          }
          else
          {
            parsed = new StringBuilder(ToLiteral(expression));
          }
        }
      }
      catch (Exception ex)
      {
        // The message gives the sheet and cell address and the raw formula, with the parser's
        // message after near, and keeps the parser exception as inner exception.
        string message = string.Format("Error parsing Field '{0}'!{1}{2}" + Environment.NewLine + "Expression {3}" + Environment.NewLine + "near {4}", field.Worksheet, field.ColumnIndex, field.RowIndex, field.Formula, ex.Message);
        throw new InvalidOperationException(message, ex);
      }
      // The field is stored before its dependencies are visited, so a cell that refers back to
      // itself, directly or through other cells, is found by the lookup above and the recursion
      // stops.
      field.ParsedExpression = parsed.ToString();
      _properties.Add(getProperty, field);

      // rangeVars holds every cell the formula referred to, including cells of expanded ranges and
      // named ranges; collecting each one in turn puts the full set of needed cells into
      // _properties.
      if (recursive && (rangeVars != null))
      {
        foreach (Field rangeVar in rangeVars)
        {
          GetProperties(workbook, rangeVar, recursive);
        }
      }
    }

    /// <summary>
    /// Parses an expression.
    /// </summary>
    /// <param name="expression"></param>
    /// <param name="currentWorksheet"></param>
    /// <param name="variables"></param>
    /// <returns></returns>
    private StringBuilder Parse(string expression, string currentWorksheet, ref List<Field> variables)
    {
      // The list is shared by the nested calls made for functions, bracketed groups and named
      // ranges, so every cell referenced by one formula ends up in one list.
      if (variables == null)
      {
        variables = new List<Field>();
      }
      if (string.IsNullOrEmpty(expression))
      {
        return new StringBuilder(0.ToString());
      }
      expression = expression.Trim();
      // Text without a leading = is returned as it is, so constants such as 42 pass through, and
      // so does the sorted default true supplied by GetFunction.
      if (expression[0] != '=')
      {
        return new StringBuilder(expression);
      }
      expression = expression.Substring(1);
      StringBuilder parsed = new StringBuilder();
      System.Text.StringBuilder lastOperand = null;

      // Each call consumes one operand and the operator after it and hands back the remainder;
      // expression becomes null only after the last operand, which ends the loop. Operators are
      // copied in order, so A1+2*B2 on the first sheet becomes Ws0_A1()+2*Ws0_B2() and C# applies
      // its own precedence to + - * /.
      while (expression != null)
      {
        GetNextOperand(parsed, expression, currentWorksheet, ref variables, ref lastOperand, out expression);
      }
      string condition = parsed.ToString();
      // A single = in the formula was written as ==. The whole text is split at the first == into
      // an ExcelEquals call, so A1=5 gives ExcelEquals(Ws0_A1(), 5). >=, <= and != contain no ==
      // and stay C# operators.
      int equal = condition.IndexOf("==");
      if (equal > 0)
      {
        StringBuilder equalstring = new StringBuilder();
        equalstring.AppendFormat("ExcelEquals({0}, {1})", condition.Substring(0, equal), condition.Substring(equal + 2));
        parsed = equalstring;
      }
      return parsed;
    }

    /// <summary>
    /// Parses an operand 
    /// </summary>
    /// <param name="expression"></param>
    /// <param name="parsed"></param>
    /// <param name="rest"></param>
    private void GetNextOperand(StringBuilder parsed, string expression, string currentWorksheet, ref List<Field> variables, ref System.Text.StringBuilder lastOperand, out string rest)
    {
      // Scans one character further on each pass. prefix is the text before the current character
      // and rest is the text from it on, and the first operator, bracket or quote decides the
      // step. When parsed is null, as for the right side of ^, nothing is written: the operand
      // found is returned in lastOperand and rest starts at the operator that ended it.
      int totalLength = expression.Length;
      for (int nChar = 0; nChar < totalLength; nChar++)
      {
        // Consider the prefix, so far no operators or sub-expressions encountered.
        string prefix = expression.Substring(0, nChar).Trim();

        // test next part.
        rest = expression.Substring(nChar);
        // An empty prefix before an operator gives an empty operand, so leading signs pass
        // through: =-A1 becomes -Ws0_A1() and 2*-3 stays 2*-3.
        switch (rest[0])
        {
          // Singleton operators
          case '*':
          case '/':
          case '+':
          case '-':
          case '>':
          case '<':
          case '=':
            {
              System.Text.StringBuilder selectedOperand;
              // A pending lastOperand, such as a function call, must be followed directly by the
              // operator; any text in between means two operands side by side and is rejected.
              if (lastOperand != null)
              {
                if (!String.IsNullOrEmpty(prefix))
                {
                  throw new InvalidOperationException("Error near " + expression);
                }
                selectedOperand = lastOperand;
                lastOperand = null;
              }
              else
              {
                // Otherwise the operand is the text before the operator, resolved by GetExpression
                // into a number, boolean, cell getter call or named range.
                selectedOperand = GetExpression(currentWorksheet, prefix, variables);
              }
              if (parsed != null)
              {
                parsed.Append(selectedOperand);
                // '>=' and '<=' are kept as they are, '<>' becomes '!='
                if (rest.StartsWith(">=") || rest.StartsWith("<=") || rest.StartsWith("<>"))
                {
                  // <> is written as != and both characters are skipped, so A1<>0 gives
                  // Ws0_A1()!=0.
                  parsed.Append(rest.StartsWith("<>") ? "!=" : rest.Substring(0, 2));
                  rest = expression.Substring(nChar + 2);
                  return;
                }
                // Append operator
                parsed.Append(rest[0]);

                // Special treatment for '/' and '=':
                // '=': If we see an '='-symbol, this must have been produced by a comparision, and this must hence be a double '=='
                if (rest[0] == '=')
                {
                  parsed.Append(rest[0]);
                }
                // '/': Excel evaluates / to an double result always, hence we must cast to double in the C# code, since C# does evaluate 
                // to int, if we use two int values in our expression. We insert a cast to double
                else if (rest[0] == '/')
                {
                  parsed.Append("(double)");
                }
                // The remainder starts just after the single operator character.
                rest = expression.Substring(nChar + 1);
              }
              else
              {
                // In the parsed-null mode the operand is left pending, and rest still begins with
                // the operator, so the caller carries on from there.
                lastOperand = selectedOperand;
              }
              return;
            }
          case '^':
            {
              // The left side of ^ is the pending operand or the prefix. The right side is only
              // the next single operand, found with parsed null, and the Math.Pow result stays
              // pending in lastOperand for the next operator.
              System.Text.StringBuilder selectedOperand;
              if (lastOperand != null)
              {
                if (!String.IsNullOrEmpty(prefix))
                {
                  throw new InvalidOperationException("Error near " + expression);
                }
                selectedOperand = lastOperand;
              }
              else
              {
                selectedOperand = GetExpression(currentWorksheet, prefix, variables);
              }
              System.Text.StringBuilder nextOperand = null;
              // Because the right side stops at the next operator, A1^2+1 gives
              // Math.Pow(Ws0_A1(),2)+1. Because this call itself handles a following ^, 2^3^2
              // nests to the right as Math.Pow(2,Math.Pow(3,2)).
              GetNextOperand(null, rest.Substring(1), currentWorksheet, ref variables, ref nextOperand, out rest);
              lastOperand = new System.Text.StringBuilder();
              lastOperand.Append("Math.Pow(");
              lastOperand.Append(selectedOperand);
              lastOperand.Append(",");
              lastOperand.Append(nextOperand);
              lastOperand.Append(")");
              return;
            }
          //     Start of sub-expression.
          case '(':
            {
              // A function or bracketed group right after a pending operand has no operator
              // between them and is rejected.
              if (lastOperand != null)
              {
                throw new InvalidOperationException("Error near " + expression);
              }
              // The prefix names the function, and an empty prefix means a plain group. For
              // (A1+B1)*2, subend is 5, the group text is A1+B1, nChar becomes 6 and rest is *2,
              // and the translated group waits in lastOperand for the *.
              int subend = GetSubpart(expression.Substring(nChar + 1), ")");
              if (subend < 0)
              {
                throw new InvalidOperationException("Unbalanced '()' in " + expression);
              }
              string subExpression = expression.Substring(nChar + 1, subend);
              lastOperand = GetFunction(currentWorksheet, prefix, subExpression, variables);
              nChar += 1 + subend;
              rest = expression.Substring(nChar + 1);
              return;
            }
          case '"':    // string constant with operators within
            {
              // Quoted text is copied as a C# literal through ToLiteral without looking inside, so
              // ="a+b" gives "a+b" as a string and its + is not parsed; the closing quote is
              // skipped.
              if (lastOperand != null)
              {
                throw new InvalidOperationException("Error near " + expression);
              }
              int subend = GetSubpart(expression.Substring(nChar + 1), "\"");
              if (subend < 0)
              {
                throw new InvalidOperationException("Unbalanced '\"' in " + expression);
              }
              string subExpression = expression.Substring(nChar + 1, subend);
              parsed.Append(ToLiteral(subExpression));
              nChar += 1 + subend;
              rest = expression.Substring(nChar + 1);
              return;
            }
        }
      }
      // No operator was found, so the whole remaining text is the last operand.
      System.Text.StringBuilder finalOperand;
      if (lastOperand != null)
      {
        // Leftover text after a pending operand, as in (A1)B1, means two operands side by side.
        if (!String.IsNullOrEmpty(expression))
        {
          throw new InvalidOperationException("Error near " + expression);
        }
        finalOperand = lastOperand;
        lastOperand = null;
      }
      else
      {
        finalOperand = GetExpression(currentWorksheet, expression, variables);
      }
      if (parsed != null)
      {
        parsed.Append(finalOperand);
        // A null rest tells Parse's loop to stop.
        rest = null;
      }
      else
      {
        lastOperand = finalOperand;
        // In the parsed-null mode an empty rest makes the caller's Parse loop run once more, and
        // that pass appends the pending operand.
        rest = "";
      }
    }

    /// <summary>
    /// Parses an expression.
    /// Operators and brackets are taken care of in the parse method, hence, what is left
    /// here is numbers, textstrings, named ranges or cells.
    /// </summary>
    /// <param name="currentWorksheet"></param>
    /// <param name="expression"></param>
    /// <param name="variables"></param>
    private StringBuilder GetExpression(string currentWorksheet, string expression, List<Field> variables)
    {
      StringBuilder result = new StringBuilder();
      expression = expression.Trim();
      string part;
      int length = expression.Length;
      // Empty text gives an empty result; this is what lets a leading sign through in
      // GetNextOperand.
      if (length == 0)
      {
        return result;
      }
      // Is it a number?
      double number;
      // Numbers are parsed and printed again with the invariant culture, so 1.5 stays 1.5 and 1E3
      // becomes 1000 in the C# source, whatever the machine's culture.
      if (Double.TryParse(expression, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
      {
        result.Append(number.ToString(CultureInfo.InvariantCulture));
        return result;
      }

      // Is it a percentage number?
      if (expression[length - 1] == '%')
      {
        // A trailing % divides by 100, so 5% becomes 0.05.
        if (Double.TryParse(expression.Substring(0, length - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
        {
          result.Append((number / 100.0).ToString(CultureInfo.InvariantCulture));
          return result;
        }
      }

      // Is it a boolean literal?
      bool boolvalue;
      // Boolean.TryParse accepts true and false in any letter case, and they are written in lower
      // case as C# literals.
      if (Boolean.TryParse(expression, out boolvalue))
      {
        result.Append(boolvalue.ToString().ToLower());
        return result;
      }

      // WAHR and FALSCH, in any letter case, are mapped to true and false as well.
      if (expression.Equals("WAHR", StringComparison.InvariantCultureIgnoreCase))
      {
        result.Append("true");
        return result;
      }
      if (expression.Equals("FALSCH", StringComparison.InvariantCultureIgnoreCase))
      {
        result.Append("false");
        return result;
      }

      // Is it a cell address?
      Field variable;
      // Text that Field.TryParse does not accept as a cell address is treated as a named range.
      // Surrounding single quotes are trimmed, the workbook supplies the name's definition, and
      // that text is parsed again on the current sheet and wrapped in parentheses, so its cells
      // join variables too.
      if (!Field.TryParse(currentWorksheet, expression, out variable))
      {
        // No, must be a named range (RangeName)
        string nameToMatch = expression.Trim(new char[] { '\'' });

        string rangeName = _workbook.GetNameField(currentWorksheet, nameToMatch);
        result = new StringBuilder("(");
        result.Append(Parse(rangeName, currentWorksheet, ref variables));
        result.Append(")");
        return result;
      }
      // The cell is recorded so GetProperties later generates its getter, and it becomes a call to
      // that getter, so B3 on the first sheet gives Ws0_B3().
      variables.Add(variable);
      part = GetGetPropertyName(variable) + "()";
      result.Append(part);
      return result;
    }
    #endregion Member utils

    #region Formula utils

    /// <summary>
    /// Utility method to find the end of an expression, takes parentheses and quotes into account
    /// </summary>
    /// <param name="expression"></param>
    /// <param name="end"></param>
    /// <returns></returns>
    public static int GetSubpart(string expression, string end)
    {
      // Returns the index of the first end at the outer level. For 1,(2,3)),4 with end ) the
      // bracket at 2 is skipped up to its own ) at 6, and 7 is returned.
      int total = expression.Length;
      for (int nPos = 0; nPos < total; nPos++)
      {
        string rest = expression.Substring(nPos);
        if (rest.StartsWith(end))
        {
          return nPos;
        }
        // Quoted text and bracketed groups are skipped as a whole by recursive calls, so a comma
        // or ) inside them is not taken as the end; the loop increment then steps past the closing
        // character.
        if (rest.StartsWith("\""))
        {
          int ret = GetSubpart(expression.Substring(nPos + 1), "\"");
          if (ret < 0)
          {
            throw new InvalidOperationException(expression);
          }
          nPos += ret + 1;
        }
        else if (rest.StartsWith("("))
        {
          int ret = GetSubpart(expression.Substring(nPos + 1), ")");
          if (ret < 0)
          {
            throw new InvalidOperationException(expression);
          }
          nPos += ret + 1;
        }
      }
      // -1 means the end was not found at the outer level; the argument splitters take it as
      // meaning there is no further argument.
      return -1;
    }

    /// <summary>
    /// Collects the fields referenced by an expression
    /// </summary>
    /// <param name="expression"></param>
    /// <param name="currentWorksheet"></param>
    /// <param name="rangeVars"></param>
    /// <returns></returns>
    public static void GetFields(string expression, string currentWorksheet, ref List<Field> rangeVars)
    {
      // A new Coder is used so no other instance's state is touched; the generated text is thrown
      // away and only the cells collected in rangeVars are kept.
      Coder creator = new Coder();
      // Just calls the parse method
      creator.Parse(expression, currentWorksheet, ref rangeVars);
    }

    /// <summary>
    /// Gets a function.
    /// </summary>
    /// <param name="currentWorksheet"></param>
    /// <param name="function"></param>
    /// <param name="parameters"></param>
    private StringBuilder GetFunction(string currentWorksheet, string function, string parameters, List<Field> variables)
    {
      // Arguments are split at outer-level commas with GetSubpart, and each is parsed again as a
      // formula by putting = in front. Arguments after the first are indented in the generated
      // code, and function names match in any letter case.
      string indentation = "        ";
      string comma = ",";
      StringBuilder parsed = new StringBuilder();
      // No name before the bracket means a plain group, parsed and kept in parentheses.
      if (string.IsNullOrEmpty(function))
      {
        parsed.Append("(");
        parsed.Append(Parse("=" + parameters, currentWorksheet, ref variables));
        parsed.Append(")");
      }
      else if (function.Equals("PI", StringComparison.InvariantCultureIgnoreCase))
      {
        // PI takes no arguments; PI() gives Math.PI.
        if (!string.IsNullOrEmpty(parameters))
        {
          throw new InvalidOperationException("Expected no parameters");
        }
        parsed.Append("Math.PI");
      }
      else
      {
        // The first outer-level comma separates base and exponent, so POWER(A1,2) gives Math.Pow
        // over the two parsed arguments.
        if (function.Equals("POTENZ", StringComparison.InvariantCultureIgnoreCase) || function.Equals("POWER", StringComparison.InvariantCultureIgnoreCase))
        {
          int p1 = GetSubpart(parameters, comma);
          string @base = "=" + parameters.Substring(0, p1);
          string exponent = "=" + parameters.Substring(p1 + 1);
          parsed.Append("Math.Pow(");
          parsed.Append(Parse(@base, currentWorksheet, ref variables));
          parsed.AppendLine(",");
          parsed.AppendFormat("{0}{1}", indentation, Parse(exponent, currentWorksheet, ref variables));
          parsed.Append(")");
        }
        else if (function.Equals("LOG", StringComparison.InvariantCultureIgnoreCase))
        {
          // With one argument the result is Math.Log10; with two it is Math.Log(value, base), so
          // LOG(8,2) yields Math.Log with 8 and 2 as its arguments.
          int p1 = GetSubpart(parameters, comma);
          if (p1 < 0)
          {
            string value = "=" + parameters.Substring(0);
            parsed.Append("Math.Log10(");
            parsed.Append(Parse(value, currentWorksheet, ref variables));
            parsed.Append(")");
          }
          else
          {
            string value = "=" + parameters.Substring(0, p1);
            string @base = "=" + parameters.Substring(p1 + 1);
            parsed.Append("Math.Log(");
            parsed.Append(Parse(value, currentWorksheet, ref variables));
            parsed.AppendLine(",");
            parsed.AppendFormat("{0}{1}", indentation, Parse(@base, currentWorksheet, ref variables));
            parsed.Append(")");
          }
        }
        else if (function.Equals("RUNDEN", StringComparison.InvariantCultureIgnoreCase) || function.Equals("ROUND", StringComparison.InvariantCultureIgnoreCase))
        {
          int p1 = GetSubpart(parameters, comma);
          string value = "=" + parameters.Substring(0, p1);
          string nDigits = "=" + parameters.Substring(p1 + 1);
          parsed.Append("Math.Round(");
          parsed.Append(Parse(value, currentWorksheet, ref variables));
          parsed.AppendLine(",");
          // Excel  numbers are stored as double, but sometimes appear at other places as int, e.g. as the number of decimals
          // in this case, call must be typecasted correctly
          parsed.AppendFormat("{0}(int)({1})", indentation, Parse(nDigits, currentWorksheet, ref variables));
          // AwayFromZero rounds halves away from zero, so 2.5 becomes 3 and -2.5 becomes -3,
          // whereas the default of Math.Round would give 2 and -2.
          parsed.Append(", MidpointRounding.AwayFromZero)");
        }
        else if (function.Equals("SUMME", StringComparison.InvariantCultureIgnoreCase) || function.Equals("SUM", StringComparison.InvariantCultureIgnoreCase))
        {
          // GetParamList expands ranges, so SUM(A1:A3,5) passes each cell of A1:A3 as its own
          // argument followed by 5, and Summe receives a flat argument list; MAX, MIN and OR below
          // work the same way.
          parsed.AppendLine("Summe(");
          parsed.Append(GetParamList(parameters, currentWorksheet, variables, indentation));
          parsed.Append(")");
        }
        else if (function.Equals("MAX", StringComparison.InvariantCultureIgnoreCase))
        {
          parsed.AppendLine("Max(");
          parsed.Append(GetParamList(parameters, currentWorksheet, variables, indentation));
          parsed.Append(")");
        }
        else if (function.Equals("MIN", StringComparison.InvariantCultureIgnoreCase))
        {
          parsed.AppendLine("Min(");
          parsed.Append(GetParamList(parameters, currentWorksheet, variables, indentation));
          parsed.Append(")");
        }
        else if (function.Equals("SVERWEIS", StringComparison.InvariantCultureIgnoreCase) || function.Equals("VLOOKUP", StringComparison.InvariantCultureIgnoreCase))
        {
          // p2 and p3 are measured from the text after the previous comma, hence the offsets. For
          // A1,B1:C5,2,FALSE: p1 is 2, p2 is 5 and p3 is 1, which gives search A1, range B1:C5
          // from index 3, column 2 from index 9 and sorted FALSE from index 11.
          int p1 = GetSubpart(parameters, comma);
          int p2 = GetSubpart(parameters.Substring(p1 + 1), comma);
          int p3 = GetSubpart(parameters.Substring(p1 + 2 + p2), comma);

          string search = "=" + parameters.Substring(0, p1);
          string range = parameters.Substring(p1 + 1, p2);
          string column;
          // Without a fourth argument sorted is the C# literal true; it has no leading = and so
          // passes through Parse unchanged.
          string sorted = "true";
          if (p3 < 0)
          {
            column = "=" + parameters.Substring(p1 + 2 + p2);
          }
          else
          {
            column = "=" + parameters.Substring(p1 + 2 + p2, p3);
            sorted = "=" + parameters.Substring(p1 + 3 + p2 + p3);
          }
          parsed.Append("SVerweis(");
          parsed.Append(Parse(search, currentWorksheet, ref variables));
          parsed.AppendLine(",");
          // The table is passed as a single Range call rather than as expanded cells. Its cells
          // are added to variables afterwards so that their getters are generated as well.
          parsed.AppendFormat("{0}{1}", indentation, RangeMethod(range, currentWorksheet, out List<Field> rangeFields));
          parsed.AppendLine(",");
          // The column number is cast to int, as Math.Round's digit count is above.
          parsed.AppendFormat("{0}(int)({1})", indentation, Parse(column, currentWorksheet, ref variables));
          parsed.AppendLine(",");
          parsed.AppendFormat("{0}{1}", indentation, Parse(sorted, currentWorksheet, ref variables));
          parsed.Append(")");
          variables.AddRange(rangeFields);
        }
        else if (function.Equals("WENN", StringComparison.InvariantCultureIgnoreCase) || function.Equals("IF", StringComparison.InvariantCultureIgnoreCase))
        {
          // The else part starts after both commas, at p1 + 2 + p2, because p2 is counted from the
          // text after the first comma.
          int p1 = GetSubpart(parameters, comma);
          int p2 = GetSubpart(parameters.Substring(p1 + 1), comma);
          string value = "=" + parameters.Substring(0, p1);
          string then = "=" + parameters.Substring(p1 + 1, p2);
          string @else = "=" + parameters.Substring(p1 + 2 + p2);
          parsed.Append("(");
          parsed.Append(Parse(value, currentWorksheet, ref variables));
          parsed.AppendLine("?");
          parsed.Append(indentation + Parse(then, currentWorksheet, ref variables));
          parsed.AppendLine(":");
          StringBuilder otherValue = Parse(@else, currentWorksheet, ref variables);
          // An else branch that parses to the string literal "Fehler" is replaced by double.NaN,
          // which can be combined with a numeric then-branch in the C# conditional.
          if (otherValue.ToString() == "\"Fehler\"")
          {
            otherValue = new StringBuilder("double.NaN");
          }
          parsed.Append(indentation + otherValue);
          parsed.Append(")");
        }
        else if (function.Equals("ODER", StringComparison.InvariantCultureIgnoreCase) || function.Equals("OR", StringComparison.InvariantCultureIgnoreCase))
        {
          parsed.AppendLine("Oder(");
          parsed.Append(GetParamList(parameters, currentWorksheet, variables, indentation));
          parsed.Append(")");
        }
        else if (function.Equals("VERKETTEN", StringComparison.InvariantCultureIgnoreCase) || function.Equals("CONCATENATE", StringComparison.InvariantCultureIgnoreCase))
        {
          parsed.AppendLine("Verketten(");
          int pos = 0;
          int p = 0;
          // Each argument is parsed with Parse, not ParseRange, so ranges are not expanded here;
          // each is turned into text with .ToString(), and pos moves past each comma until
          // GetSubpart finds none.
          do
          {
            p = GetSubpart(parameters.Substring(pos), comma);
            string param;
            if (p >= 0)
            {
              param = "=" + parameters.Substring(pos, p);
            }
            else
            {
              param = "=" + parameters.Substring(pos);
            }
            parsed.Append(indentation + Parse(param, currentWorksheet, ref variables));
            parsed.Append(".ToString()");
            if (p >= 0)
            {
              parsed.AppendLine(",");
              pos = pos + p + 1;
            }
          } while (p >= 0);
          parsed.Append(")");
        }
        else
        {
          throw new NotImplementedException("Unhandled function " + function);
        }
      }

      return parsed;
    }

    /// <summary>
    /// Gets a parameter list.
    /// </summary>
    /// <param name="parameters"></param>
    /// <param name="currentWorksheet"></param>
    /// <param name="variables"></param>
    private StringBuilder GetParamList(string parameters, string currentWorksheet, List<Field> variables, string indent)
    {
      // Same comma walk as for CONCATENATE, but each argument goes through ParseRange so a range
      // expands into one getter call per cell, and arguments are separated by a comma and a line
      // break.
      StringBuilder parsed = new StringBuilder();
      int pos = 0;
      int p = 0;
      string comma = ",";
      do
      {
        p = GetSubpart(parameters.Substring(pos), comma);
        string param;
        if (p >= 0)
        {
          param = "=" + parameters.Substring(pos, p);
        }
        else
        {
          param = "=" + parameters.Substring(pos);
        }
        parsed.Append(indent + ParseRange(param, currentWorksheet, ref variables, indent));
        if (p >= 0)
        {
          parsed.AppendLine(",");
          pos = pos + p + 1;
        }
      } while (p >= 0);
      return parsed;
    }

    /// <summary>
    /// Parses an expression containing a range.
    /// All other things are just forwarded to the Parse() method.
    /// </summary>
    /// <param name="expression"></param>
    /// <param name="currentWorksheet"></param>
    /// <param name="variables"></param>
    /// <param name="indent"></param>
    private StringBuilder ParseRange(string expression, string currentWorksheet, ref List<Field> variables, string indent)
    {
      if (variables == null)
      {
        variables = new List<Field>();
      }
      // Anything that is not a formula is handed to Parse unchanged.
      if (expression == null || !expression.StartsWith("="))
      {
        return Parse(expression, currentWorksheet, ref variables);
      }

      string range = expression.Substring(1);
      Range test;

      // If we have a range like A2:A8, we must treat it differently than a singular cell such as 
      // A2.
      // We cannot possibly know the size of a range in advance, e.g. if the whole range A:A is allowed.
      // If we know it, we could just add all values within the range instead ranging over a Matrix.GetRange.
      // In order to determine if we have such a range, we test if Range.TryParse does work, since this routine will
      // return true only if we have something like Cell1:Cell2. If we have just a cell, it will return false.
      if (Range.TryParse(null, currentWorksheet, range, out test))
      {
        // Each cell of the enclosing rectangle is parsed as its own one-cell formula on its own
        // sheet, so it is recorded in variables and becomes a getter call.
        StringBuilder result = new StringBuilder();
        // Get the enclosing rectangle of the range. We will range over it.
        List<Field> fields = Matrix.GetRangeFields(range, currentWorksheet, true);
        int nLines = 0;
        foreach (Field field in fields)
        {
          // nLines counts the cells on the current line; after every nine cells a line break and
          // the indent are inserted to keep the generated argument list readable.
          if (nLines > 8)
          {
            result.AppendLine();
            result.Append(indent);
            nLines = 0;
          }
          // Cells are separated by commas; nothing goes before the first one.
          if (result.Length > 0)
          {
            result.Append(",");
          }

          // Build a string with all the cells. The cells are handled as expressions
          // that happen to consist of just a cell name.
          string subExpression = string.Format("={0}", field);
          result.AppendFormat(Parse(subExpression, field.Worksheet, ref variables).ToString());
          ++nLines;
        }
        return result;
      }

      // Simple cell (or other complicated expression)
      return Parse(expression, currentWorksheet, ref variables);
    }

    /// <summary>
    /// Creates the Range(..) call covering the fields of a range
    /// </summary>
    /// <param name="range"></param>
    /// <param name="currentWorksheet"></param>
    /// <param name="fields"></param>
    /// <returns></returns>
    private static string RangeMethod(string range, string currentWorksheet, out List<Field> fields)
    {
      // Rebuilds the address from the first and last field of the rectangle and takes the sheet
      // from the first field, so fields B1 to C5 on sheet Data give Range("Data", "B1:C5").
      fields = Matrix.GetRangeFields(range, currentWorksheet, true);
      int n = fields.Count;
      Field field0 = fields[0];
      Field fieldn1 = fields[n - 1];
      string ws = field0.Worksheet;
      range = string.Format("{0}{1}:{2}{3}", field0.ColumnIndex, field0.RowIndex, fieldn1.ColumnIndex, fieldn1.RowIndex);
      string method = string.Format("Range({0}, {1})", ToLiteral(ws), ToLiteral(range));
      return method;
    }

    /// <summary>
    /// Formats a text as a C# string literal
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static string ToLiteral(string value)
    {
      using (StringWriter writer = new StringWriter())
      using (CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp"))
      {
        // CodeDom writes the string as a quoted C# literal with escapes, so He said "hi" becomes
        // "He said \"hi\""; a new provider is created for each call.
        provider.GenerateCodeFromExpression(new CodePrimitiveExpression(value), writer, new CodeGeneratorOptions());
        return writer.ToString();
      }
    }
    #endregion Formula utils

    #region Names

    /// <summary>
    /// Gets the name of the member variable used to cache the value
    /// </summary>
    /// <param name="field"></param>
    /// <returns></returns>
    private string GetMemberName(Field field)
    {
      string name = GetCellName(field);
      // Lower-cases only the first character and puts an underscore in front, so getter Ws0_B3
      // gets the cache field _ws0_B3.
      string memberName = string.Format("_{0}{1}", name.ToLower().Substring(0, 1), name.Substring(1));
      return memberName;
    }

    /// <summary>
    /// Gets the name of the method used to read the field
    /// </summary>
    /// <param name="field"></param>
    /// <returns></returns>
    private string GetGetPropertyName(Field field)
    {
      // The getter carries the plain cell name, which is also the key of _properties.
      return GetCellName(field);
    }

    /// <summary>
    /// Gets the name of the method used to set the field
    /// </summary>
    /// <param name="field"></param>
    /// <returns></returns>
    private string GetSetPropertyName(Field field)
    {
      string cell = GetCellName(field);
      // The setter name is the cell name with Set in front, so Ws0_B3 gets SetWs0_B3.
      string propertyName = string.Format("Set{0}", cell);
      return propertyName;
    }

    /// <summary>
    /// Gets the name of the cell and worksheet.
    /// </summary>
    /// <param name="field"></param>
    /// <returns></returns>
    private string GetCellName(Field field)
    {
      string worksheet = GetWorksheetName(field.Worksheet);
      // Joins the short sheet name with the formatted column and row, so a cell with column B and
      // row 3 on the first sheet seen becomes Ws0_B3.
      string cell = string.Format("{0}_{1}{2}", worksheet, field.ColumnIndex, field.RowIndex);
      return cell;
    }

    /// <summary>
    /// Gets the name of the worksheet
    /// </summary>
    /// <param name="worksheet"></param>
    /// <returns></returns>
    private string GetWorksheetName(string worksheet)
    {
      string shortName;
      // A Coder used only through GetFields never runs CreateCode, so the dictionary may not exist
      // yet.
      if (_wsNames == null)
      {
        _wsNames = new Dictionary<string, string>();
      }
      if (!_wsNames.TryGetValue(worksheet, out shortName))
      {
        // Short names are numbered in the order sheets are first seen, Ws0, Ws1 and so on; they
        // stay unique because entries are never removed during a run.
        shortName = "Ws" + _wsNames.Count;
        _wsNames.Add(worksheet, shortName);
      }
      return shortName;
    }

    #endregion Names
  }
}
