/*
 * Windows Forms front end that loads an Excel workbook, shows per-column element inputs and fixed
 * parameter cells of a chosen worksheet, runs a risk calculation engine once per sheet column and
 * writes a result workbook from a template. Choosing a file fills the worksheet list, and each
 * worksheet change rebuilds both input grids through UpdateSheet. On Berechnen, the configured
 * hazards are wrapped in info objects. Each chosen column is read into an Input and fed to the
 * engine, and its output is appended to the simple hazards, weighted by the column's length.
 * ExportInputs and ExportResult then copy the inputs and the combined curves into a copy of the
 * template, while grid columns are coloured red or green to show which columns failed or
 * succeeded.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Resources;

using Ddx = Privivan.Risiko.ScreeningStrassen.UI.Ddx;
using Privivan.ExcelBooster;

namespace Privivan.Risiko.ScreeningStrassen.UI
{
   public partial class WdgScreening : Form
   {
      #region Fields

      /// <summary>
      /// Set by the constructor and read by the static Translate methods, so translating needs a
      /// form instance to have been constructed first.
      /// </summary>
      private static ResourceManager _resmgr;
      /// <summary>
      /// Null until the first input file is chosen; UpdateElemente and UpdateParameter use this to
      /// decide whether sheet values are shown. The same object is reused for later files, since
      /// UpdateWorksheets closes and reopens it.
      /// </summary>
      private Workbook _wb;

      // List management
      private bool _suspend;
      /// <summary>
      /// Background of the four descriptive grid columns; GetSelectedColumns also uses it as the
      /// marker that tells descriptive columns from sheet columns, so sheet columns must not get
      /// this colour.
      /// </summary>
      private readonly Color _infoColor = SystemColors.ButtonFace;
      private DataGridViewCellStyle _defaultStyle;
      private DataGridViewCellStyle _errorStyle;
      private DataGridViewCellStyle _correctStyle;

      #endregion

      #region Constructor

      public WdgScreening()
      {
         // Must come first: the styles below read dgvElemente, which exists only after
         // InitializeComponent.
         this.InitializeComponent();

         // _defaultStyle is the grid's own DefaultCellStyle object, not a copy; the error and
         // correct styles are clones that differ from it only in background and selection colours.
         _defaultStyle = dgvElemente.DefaultCellStyle;
         _errorStyle = _defaultStyle.Clone();
         _errorStyle.BackColor = Color.LightPink;
         _errorStyle.SelectionBackColor = Color.DarkRed;
         _correctStyle = _defaultStyle.Clone();
         _correctStyle.BackColor = Color.LightGreen;
         _correctStyle.SelectionBackColor = Color.DarkGreen;

         // Translate(this) replaces designer texts such as "Berechnen" with resource strings, so
         // the resource manager has to be set right before it.
         _resmgr = RescDe.ResourceManager;
         Translate(this);
      }

      #endregion

      #region Language

      /// <summary>
      /// Walks the control tree depth-first and translates each control's Text; components outside
      /// Controls, such as the file dialogs, are left as they are.
      /// </summary>
      internal static void Translate(Control cnt)
      {
         cnt.Text = Translate(cnt.Text);
         foreach (Control current in cnt.Controls)
         {
            Translate(current);
         }
      }

      /// <summary>
      /// Looks the text up as a resource key; null, empty or unknown keys give the text back
      /// unchanged, so an untranslated key is still shown as its key.
      /// </summary>
      internal static string Translate(string text)
      {
         if (String.IsNullOrEmpty(text))
         {
            return text;
         }

         string result = _resmgr.GetString(text);
         if (String.IsNullOrEmpty(result))
         {
            result = text;
         }
         return result;
      }

      #endregion

      #region Updates

      /// <summary>
      /// Loads the file named in txtEingabe and refills the worksheet list, selecting the first
      /// sheet. A workbook without sheets leaves nothing selected, so the following UpdateSheet
      /// shows only the descriptive columns.
      /// </summary>
      private void UpdateWorksheets()
      {
         if (_wb == null)
         {
            _wb = new Workbook();
         }
         else
         {
            _wb.Close();
         }

         _wb.Open(this.txtEingabe.Text);
         string[] worksheets = new List<string>(_wb.Sheets).ToArray();

         try
         {
            // Clearing and refilling fires SelectedIndexChanged, which calls UpdateSheet; with the
            // flag set UpdateElemente and UpdateParameter return at once, and the single
            // UpdateSheet below rebuilds the grids after the list is complete. The finally clears
            // the flag even if filling throws.
            _suspend = true;
            this.lstWorksheet.Items.Clear();
            this.lstWorksheet.Items.AddRange(worksheets);
            if (this.lstWorksheet.Items.Count > 0)
            {
               this.lstWorksheet.SelectedItem = this.lstWorksheet.Items[0];
            }
         }
         finally
         {
            _suspend = false;
         }

         UpdateSheet();
      }

      /// <summary>
      /// Fills the hidden hazard grid with Leitstoff and Indikator of the simple (GefaehrdungE)
      /// hazards; other hazard kinds are skipped. The translated column names serve both as header
      /// and as DataPropertyName, which keeps each grid column bound to its table column.
      /// </summary>
      private void UpdateGefahr()
      {
         this.dgvGefahr.Columns.Clear();
         this.dgvGefahr.AutoGenerateColumns = false;

         DataTable tblGefahr = new DataTable("Gefaehrdung");
         DataColumn colLeitstoff = tblGefahr.Columns.Add(Translate("Leitstoff"), typeof(string));
         DataColumn colIndikator = tblGefahr.Columns.Add(Translate("Indikator"), typeof(string));

         DataGridViewTextBoxColumn clmLeitstoff = new DataGridViewTextBoxColumn();
         { 
            clmLeitstoff.HeaderText = colLeitstoff.ColumnName;
            clmLeitstoff.DataPropertyName = colLeitstoff.ColumnName;
            clmLeitstoff.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
         }

         this.dgvGefahr.Columns.Add(clmLeitstoff);

         DataGridViewTextBoxColumn clmIndikator = new DataGridViewTextBoxColumn();
         {
            clmIndikator.HeaderText = colIndikator.ColumnName;
            clmIndikator.DataPropertyName = colIndikator.ColumnName;
            clmIndikator.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
         }

         this.dgvGefahr.Columns.Add(clmIndikator);

         foreach (Ddx.GefaehrdungBasis gBasis in Ddx.Default.Gefaehrdungen)
         {
            Ddx.GefaehrdungE gEinfach = gBasis as Ddx.GefaehrdungE;
            if (gEinfach == null)
            {
               continue;
            }

            DataRow row = tblGefahr.NewRow();
            row[colLeitstoff] = gEinfach.Leitstoff;
            row[colIndikator] = gEinfach.Indikator;

            tblGefahr.Rows.Add(row);
         }
         // AcceptChanges plus a view with delete, add and edit turned off make the bound grid
         // read-only.
         tblGefahr.AcceptChanges();

         DataView dv = new DataView(tblGefahr);
         dv.AllowDelete = dv.AllowNew = dv.AllowEdit = false;
         this.dgvGefahr.DataSource = dv;
      }

      /// <summary>
      /// Puts the default style on every cell, removing the red and green marks of an earlier
      /// calculation.
      /// </summary>
      private void ResetStyle(DataGridView grd)
      {
         for (int i = 0, count = grd.Columns.Count; i < count; ++i)
         {
            SetStyle(grd, i, _defaultStyle);
         }
      }

      /// <summary>
      /// Sets one style on the cell of the given column in every row, then invalidates the grid so
      /// the new colours are painted.
      /// </summary>
      private static void SetStyle(DataGridView grd, int columnIndex, DataGridViewCellStyle style)
      {
         foreach (DataGridViewRow row in grd.Rows)
         {
            row.Cells[columnIndex].Style = style;
         }
         grd.Invalidate();
      }

      /// <summary>
      /// Rebuilds both grids for the current workbook and sheet, then clears any result colours.
      /// Runs at load without a workbook, after a file is loaded and on every sheet change.
      /// </summary>
      private void UpdateSheet()
      {
         UpdateElemente();
         UpdateParameter();

         ResetStyle(dgvElemente);
         ResetStyle(dgvParameter);
      }

      /// <summary>
      /// Builds the element grid: four descriptive columns (Zeile, Eingabefeld, Beschreibung,
      /// Einheit) followed by one column per used column of the sheet, and one row per configured
      /// element field holding the texts at that field's row in every sheet column.
      /// </summary>
      private void UpdateElemente()
      {
         if (_suspend)
         {
            return;
         }

         // Mono's grid moves the current cell while the columns are cleared and then reaches for a
         // column that is already gone, so the current cell is dropped first.
         this.dgvElemente.CurrentCell = null;
         this.dgvElemente.Columns.Clear();

         // With no workbook or no selected sheet, columns stays 0 and worksheet null, so only the
         // descriptive columns are built and the read loop below never touches _wb.
         int columns = 0;
         string worksheet = null;
         if (_wb != null && this.lstWorksheet.SelectedItem != null)
         {
            int dummy;
            worksheet = (string)this.lstWorksheet.SelectedItem;
            // Only the column count of the sheet's dimension is used; the row count is discarded.
            _wb.GetDimension(worksheet, out dummy, out columns);
         }

         DataTable table = new DataTable();
         table.Columns.Add(Translate("Zeile"), typeof(int));
         table.Columns.Add(Translate("Eingabefeld"), typeof(string));
         table.Columns.Add(Translate("Beschreibung"), typeof(string));
         table.Columns.Add(Translate("Einheit"), typeof(string));

         // Sheet columns are named by Matrix.ColumnName with a 1-based index, so grid column 4 + i
         // carries the name of sheet column i + 1. CreateResult finds grid columns again by this
         // header text.
         for (int i = 0; i < columns; i++)
         {
            table.Columns.Add(Matrix.ColumnName(i + 1), typeof(string));
         }

         // Columns are created by hand so that DataPropertyName binds them to the translated table
         // column names and sorting stays off, keeping the row order equal to the configured field
         // order.
         this.dgvElemente.AutoGenerateColumns = false;
         this.dgvElemente.RowHeadersVisible = false;

         foreach (DataColumn column in table.Columns)
         {
            DataGridViewTextBoxColumn clm = new DataGridViewTextBoxColumn();
            clm.SortMode = DataGridViewColumnSortMode.NotSortable;
            clm.HeaderText = column.ColumnName;
            clm.DataPropertyName = column.ColumnName;

            this.dgvElemente.Columns.Add(clm);
         }

         this.dgvElemente.Columns[0].Width = 40;
         // The four descriptive columns get _infoColor; GetSelectedColumns relies on this to skip
         // them when the user selects whole columns.
         for (int i = 0; i < 4; i++)
         {
            DataGridViewColumn clm = this.dgvElemente.Columns[i];
            clm.DefaultCellStyle.BackColor = _infoColor;
         }

         // Applies the checkbox state to the new columns; the Paint handler applies it again
         // later.
         ShowElemMetaCols();

         foreach (Ddx.ElementField field in Ddx.Default.ElementFields)
         {
            // field.Row must be an integer string; int.Parse throws otherwise and the rebuild
            // stops there.
            int row = int.Parse(field.Row);
            string cell = field.EngineCell;
            string desc = field.Description;
            string einheit = field.Unit;
            List<object> data = new List<object>();
            data.Add(row);
            data.Add(cell);
            data.Add(desc);
            data.Add(einheit);

            // Example: with 3 sheet columns and an element at row 12, the grid row holds the texts
            // of row 12 in sheet columns 1 to 3.
            for (int c = 0; c < columns; ++c)
            {
               Field f = new Field(worksheet, row, Matrix.ColumnName(c + 1));
               string val = _wb.GetText(f);
               data.Add(val);
            }

            DataRow dataRow = table.NewRow();
            dataRow.ItemArray = data.ToArray();
            table.Rows.Add(dataRow);
         }

         table.AcceptChanges();
         DataView dv = new DataView(table);
         dv.AllowDelete = dv.AllowEdit = dv.AllowNew = false;

         this.dgvElemente.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
         this.dgvElemente.DataSource = dv;
         this.dgvElemente.AutoResizeColumns();
      }

      /// <summary>
      /// Builds the parameter grid: one row per configured parameter field with its cell address,
      /// engine cell, description and unit, plus, once a workbook is loaded, a Wert column with the
      /// text at the same address in the selected sheet.
      /// </summary>
      private void UpdateParameter()
      {
         if (_suspend)
         {
            return;
         }

         this.dgvParameter.Columns.Clear();
         this.dgvParameter.SelectionMode = DataGridViewSelectionMode.CellSelect;

         DataTable table = new DataTable();
         table.Columns.Add(Translate("Feld"), typeof(string));
         table.Columns.Add(Translate("Eingabefeld"), typeof(string));
         table.Columns.Add(Translate("Beschreibung"), typeof(string));
         table.Columns.Add(Translate("Einheit"), typeof(string));

         string worksheet = null;
         if (_wb != null)
         {
            if (this.lstWorksheet.SelectedItem != null)
            {
               worksheet = (string)this.lstWorksheet.SelectedItem;
            }

            // The Wert column exists only with a workbook, and the rows below add a fifth value
            // only in that case, so the item array length matches the column count.
            table.Columns.Add(Translate("Wert"), typeof(string));
         }

         this.dgvParameter.AutoGenerateColumns = false;
         this.dgvParameter.RowHeadersVisible = false;

         foreach (DataColumn column in table.Columns)
         {
            DataGridViewTextBoxColumn clm = new DataGridViewTextBoxColumn();
            clm.SortMode = DataGridViewColumnSortMode.NotSortable;
            clm.HeaderText = column.ColumnName;
            clm.DataPropertyName = column.ColumnName;

            this.dgvParameter.Columns.Add(clm);
         }

         for (int i = 0; i < 4; i++)
         {
            DataGridViewColumn clm = this.dgvParameter.Columns[i];
            clm.DefaultCellStyle.BackColor = _infoColor;
         }

         ShowParamMetaCols();

         foreach (Ddx.ParameterField field in Ddx.Default.ParameterFields)
         {
            string cell = field.EngineCell;
            string desc = field.Description;
            string einheit = field.Unit;
            List<object> data = new List<object>();
            // The engine cell is parsed without a worksheet only to get its row and column; the
            // Feld text joins them as column then row.
            Field origfield = Field.Create(null, cell);
            data.Add(string.Format("{0}{1}", origfield.ColumnIndex, origfield.RowIndex));
            data.Add(cell);
            data.Add(desc);
            data.Add(einheit);

            // Same address on the selected sheet; worksheet is null when nothing is selected.
            Field f = new Field(worksheet, origfield.RowIndex, origfield.ColumnIndex);
            if (_wb != null)
            {
               string val = _wb.GetText(f);
               data.Add(val);
            }

            DataRow dataRow = table.NewRow();
            dataRow.ItemArray = data.ToArray();
            table.Rows.Add(dataRow);
         }

         table.AcceptChanges();
         DataView dv = new DataView(table);
         dv.AllowDelete = dv.AllowEdit = dv.AllowNew = false;

         this.dgvParameter.DataSource = dv;
      }

      /// <summary>
      /// Shows or hides the descriptive element columns according to the checkbox. It also runs on
      /// every Paint, which stays quiet only because SetVisible skips unchanged values.
      /// </summary>
      private void ShowElemMetaCols()
      {
         if (this.dgvElemente.Columns == null || this.dgvElemente.Columns.Count < 4)
         { // not initialized yet
            return;
         }

         // optional first column
         if (_wb == null)
         { // without a workbook there are only the descriptive columns
            // Only without a workbook does column 0 follow the checkbox; once a workbook is loaded
            // its visibility is left as it is and only columns 1 to 3 follow.
            SetVisible(this.dgvElemente.Columns[0], chkShowElemMetaCols.Checked);
         }

         // others
         for (int i = 1; i < 4; ++i)
         {
            DataGridViewColumn column = this.dgvElemente.Columns[i];
            SetVisible(column, chkShowElemMetaCols.Checked);
         }
      }

      /// <summary>
      /// All four descriptive parameter columns follow the checkbox; the Wert column is not touched
      /// here.
      /// </summary>
      private void ShowParamMetaCols()
      {
         if (this.dgvParameter.Columns == null || this.dgvParameter.Columns.Count < 4)
         { // not initialized yet
            return;
         }

         for (int i = 0; i < 4; ++i)
         {
            DataGridViewColumn column = this.dgvParameter.Columns[i];
            SetVisible(column, chkShowParamMetaCols.Checked);
         }
      }

      /// <summary>
      /// Sets a column's Visible only when it changes: Mono's DataGridView repaints whenever Visible
      /// is set, even to the value it has.
      /// </summary>
      private static void SetVisible(DataGridViewColumn column, bool visible)
      {
         if (column.Visible != visible)
         {
            column.Visible = visible;
         }
      }

      #endregion

      #region Create

      /// <summary>
      /// Inputs read for one sheet column: Values in the order of Ddx.Default.InputFields, Length
      /// from the length field if there is one, and Exception holding a length conversion failure
      /// that CreateResult raises later.
      /// </summary>
      private class Input
      {
         public IList<object> Values;
         public double? Length;
         public Exception Exception;
      }

      /// <summary>
      /// Runs the engine once per given column, adds the output of successful columns to the hazard
      /// infos, lists failing columns, then writes the result workbook. Returns without writing
      /// when validation fails, when no column succeeds or when the user cancels the warning.
      /// </summary>
      private void CreateResult(List<GefaehrdungInfoBasis> gefaehrdungen, Workbook wb, string worksheet, IList<int> columns, string resultPath)
      {
         if (!VerifyInput(columns))
         {
            return;
         }

         BoostedBase engine = Ddx.Default.RiskCalc;
         List<Input> inputs = new List<Input>();

         wb.Reopen();
         int done = 0;
         StringBuilder errors = new StringBuilder();

         foreach (int column in columns)
         {
            // columns holds 0-based sheet column indexes; +1 gives the name used as grid header,
            // and GetInputRecords below gets the same 1-based index.
            string columnBez = Matrix.ColumnName(column + 1);

            int uiColIdx = -1;
            foreach (DataGridViewColumn col in this.dgvElemente.Columns)
            {
               if (col.HeaderText == columnBez)
               {
                  uiColIdx = col.Index;
                  break;
               }
            }

            Exception exception = null;
            Input inp = GetInputRecords(wb, worksheet, column + 1);
            try
            {
               // Clear(true) resets the shared engine before each column so the values of the
               // previous column do not carry over.
               engine.Clear(true);
               engine.InitValueList(inp.Values);
            }
            catch (Exception ex)
            {
               exception = ex;
               string s = Translate("Kolonne") + " " + columnBez;
               errors.AppendLine(s + ": " + ex.Message);
            }

            IList<object> output = null;
            if (exception == null)
            {
               // A length field that did not convert is only reported once the engine accepted the
               // values. It then marks this column red like an error of the engine.
               try
               {
                  if (inp.Exception != null)
                  {
                     throw inp.Exception;
                  }

                  output = engine.Run();
               }
               catch (Exception ex)
               {
                  exception = ex;
                  string s = Translate("Kolonne") + " " + columnBez;
                  errors.AppendLine(s + ": " + ex.Message);
               }
            }

            // A failed column is coloured red and left out of both inputs and results; a
            // successful one is kept, merged into the hazards and coloured green. Because inputs
            // holds only successful columns, the exported input columns match the columns whose
            // results went into the curves.
            if (exception != null)
            {
               SetStyle(dgvElemente, uiColIdx, _errorStyle);
            }
            else
            {
               inputs.Add(inp);
               AddResult(gefaehrdungen, output, inp.Length);
               SetStyle(dgvElemente, uiColIdx, _correctStyle);
               ++done;
            }
         }

         // Example: 4 columns with 1 failure give done 3, and the user is asked with OK/Cancel,
         // Cancel preselected; 4 failures give done 0, an error box and no output. An empty column
         // list also ends here with done 0.
         if (errors.Length > 0 || done == 0)
         {
            string msg = Translate("Ungueltige_Kolonnen_gefunden") + System.Environment.NewLine + errors;

            if (done == 0)
            {
               MessageBox.Show(this, msg, Translate("Nur_ungueltige_Kolonnen"), MessageBoxButtons.OK, MessageBoxIcon.Error);
               return;
            }

            msg += System.Environment.NewLine + System.Environment.NewLine + Translate("Resultat_fuer_gueltige_Kolonnen");
            DialogResult res = MessageBox.Show(this, msg, Translate("Ungueltige_Kolonnen"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (res != DialogResult.OK)
            {
               return;
            }
         }

         // copy template
         Workbook newwb = new Workbook();
         // Close runs in finally; if either export throws, for example on a missing chart series,
         // SaveAs is not reached and no result file is written.
         try
         {
            newwb.Open(Ddx.Default.ResultFileTemplate);
            ExportInputs(inputs, newwb);
            ExportResult(gefaehrdungen, newwb);
            newwb.SaveAs(resultPath);
         }
         finally
         {
            newwb.Close();
         }
      }

      /// <summary>
      /// Checks that an input path is given and exists, that the output path is not blank and, when
      /// only selected columns count, that at least one is selected; each failure shows its own
      /// warning and returns false.
      /// </summary>
      private bool VerifyInput(IList<int> columns)
      {
         // Eingabe
         if (String.IsNullOrEmpty(this.txtEingabe.Text))
         {
            MessageBox.Show(this, Translate("Eingabedatei_angeben"), Translate("Fehlende_Daten"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
         }
         if (!System.IO.File.Exists(this.txtEingabe.Text))
         {
            MessageBox.Show(this, Translate("Eingabedatei_existiert_nicht"), Translate("Fehlende_Daten"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
         }

         // Ausgabe
         if (string.IsNullOrEmpty(txtAusgabe.Text.Trim()))
         {
            MessageBox.Show(this, Translate("Ausgabedatei_angeben"), Translate("Fehlende_Daten"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
         }

         if (chkOnlySelColumns.Checked && (columns == null || columns.Count == 0))
         {
            MessageBox.Show(this, Translate("Kolonnen_selektieren"), Translate("Kolonnen_nicht_selektiert"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
         }

         return true;
      }

      /// <summary>
      /// Reads one value per configured input field: element fields from their row in the given
      /// 1-based sheet column, parameter fields from their fixed engine cell on the same sheet, so
      /// parameter values are the same for every column.
      /// </summary>
      private Input GetInputRecords(Workbook wb, string worksheet, int column)
      {
         List<object> objarr = new List<object>();
         double? length = null;
         string field = null;
         Input result = new Input();

         foreach (var inpField in Ddx.Default.InputFields)
         {
            Field f;
            if (inpField is Ddx.ElementField)
            {
               Ddx.ElementField elemField = (Ddx.ElementField)inpField;
               f = new Field(worksheet, int.Parse(elemField.Row), Matrix.ColumnName(column));
            }
            else if (inpField is Ddx.ParameterField)
            {
               // Field.Create parses the engine cell, and the second Field places that row and
               // column on the chosen worksheet.
               f = Field.Create(worksheet, inpField.EngineCell);
               f = new Field(worksheet, f.RowIndex, f.ColumnIndex);
            }
            else
            {
               throw new InvalidOperationException("Unhandled InputField type " + inpField.GetType());
            }

            object value = wb.Value(f);
            objarr.Add(value);

            // Only a field flagged as length field sets Length; a second such field throws at
            // once, unlike a conversion failure.
            if (!inpField.IsLengthField)
            {
               continue;
            }

            if (length.HasValue)
            {
               string s = string.Format("Multiple length fields: {0}, {1}", field, f);
               throw new InvalidOperationException(s);
            }

            // A value that cannot be converted does not stop the reading: the exception is stored,
            // Length stays null, and CreateResult raises it only after the engine has taken the
            // values.
            try
            {
               length = Convert.ToDouble(value);
            }
            catch (Exception ex)
            {
               string s = string.Format("No double value in length field {0}: {1}", f, value);
               result.Exception = new InvalidOperationException(s, ex);
            }

            // Kept only for the message about multiple length fields.
            field = f.ToString();
         }

         result.Values = objarr;
         result.Length = length;
         return result;
      }

      /// <summary>
      /// Splits the engine output among the simple hazards. Output holds, for each GefaehrdungE in
      /// configured order, as many values as it has ExcelFields, alternating W and Ausmass.
      /// Example: hazards with 4 and 2 fields use output[0..3] as pairs (0,1),(2,3) and
      /// output[4..5] as one pair. idx also advances for unselected hazards, so their values are
      /// skipped without shifting the others.
      /// </summary>
      private void AddResult(IList<GefaehrdungInfoBasis> gefaehrdungen, IList<object> output, double? length)
      {
         int idx = 0;
         foreach (GefaehrdungInfoBasis giBasis in gefaehrdungen)
         {
            GefaehrdungInfoE gInfo = giBasis as GefaehrdungInfoE;
            if (gInfo == null)
            {
               continue; // only E hazards hold calculated values
            }

            int count = gInfo.BasisGefaehrdung.ExcelFields.Count;
            if (gInfo.Selected)
            {
               var waList = new List<WAusmass>();
               for (int j = 0; j < count; j += 2)
               {
                  double w = Convert.ToDouble(output[idx + j]);
                  double a = Convert.ToDouble(output[idx + j + 1]);
                  waList.Add(new WAusmass(w, a));
               }

               // Without a length field every column weighs 1.0, so the columns count equally in
               // the later weighting.
               gInfo.AddWA(length.HasValue ? length.Value : 1.0, waList);
            }

            idx += count;
         }

      }

      /// <summary>
      /// The W/Ausmass pairs of one column together with the length used as that column's weight.
      /// </summary>
      private class WeightedWAValues
      {
         private double _length;
         private IList<WAusmass> _waValues;

         public WeightedWAValues(double length, IList<WAusmass> waValues)
         {
            _length = length;
            _waValues = waValues;
         }

         public double Length
         {
            get { return _length; }
         }

         public IList<WAusmass> WaList
         {
            get { return _waValues; }
         }
      }

      /// <summary>
      /// Wrapper per configured hazard with a selection flag; WAusmassList returns its combined
      /// W/Ausmass pairs. The _calculating flag throws when a hazard's list is asked for while it
      /// is being built, for example a sum hazard that names itself among its own summands.
      /// </summary>
      private abstract class GefaehrdungInfoBasis
      {
         private readonly Ddx.GefaehrdungBasis _gefaehrdung;
         private bool _selected;
         private bool _calculating = false;

         public GefaehrdungInfoBasis(Ddx.GefaehrdungBasis basisGefaehrdung)
         {
            _gefaehrdung = basisGefaehrdung;
         }

         public Ddx.GefaehrdungBasis BasisGefaehrdung
         {
            get { return _gefaehrdung; }
         }

         public bool Selected
         {
            get { return _selected; }
            set { _selected = value; }
         }

         public IList<WAusmass> WAusmassList()
         {
            if (_calculating)
            { 
               // to avoid recursive calls (shouldn't be there in the first place)
               throw new InvalidOperationException("Recursive call");
            }

            IList<WAusmass> wAusmassList;
            try
            {
               _calculating = true;
               wAusmassList = WAusmassListBase();
            }
            finally
            {
               _calculating = false;
            }

            return wAusmassList;
         }

         protected abstract IList<WAusmass> WAusmassListBase();
      }

      /// <summary>
      /// Sum hazard: its list is the concatenation of the lists of the hazards named in Summanden,
      /// looked up by name in the shared list. That list is the one GetConfiguredGefaehrdungen
      /// fills, so summands configured after this hazard are found as well once it is complete. An
      /// unknown name throws.
      /// </summary>
      private class GefaehrdungInfoS : GefaehrdungInfoBasis
      {
         private readonly Ddx.GefaehrdungS _gefaehrdung;
         private List<GefaehrdungInfoBasis> _all;

         public GefaehrdungInfoS(Ddx.GefaehrdungS basisGefaehrdung, List<GefaehrdungInfoBasis> all)
            : base(basisGefaehrdung)
         {
            _gefaehrdung = basisGefaehrdung;
            _all = all;
         }

         protected override IList<WAusmass> WAusmassListBase()
         {
            var summedWaList = new List<WAusmass>();
            foreach (string summand in _gefaehrdung.Summanden)
            {
               bool found = false;
               foreach (GefaehrdungInfoBasis gi in _all)
               {
                  if (gi.BasisGefaehrdung.Name == summand)
                  {
                     summedWaList.AddRange(gi.WAusmassList());
                     found = true;
                     break;
                  }
               }

               if (!found)
               {
                  throw new InvalidOperationException(string.Format("Gefaehrdung {0} not found", summand));
               }
            }

            return summedWaList;
         }
      }

      /// <summary>
      /// Simple hazard that collects one entry per successfully calculated column through AddWA.
      /// </summary>
      private class GefaehrdungInfoE : GefaehrdungInfoBasis
      {
         private readonly Ddx.GefaehrdungE _gefaehrdung;
         private List<WeightedWAValues> _waValues;

         public GefaehrdungInfoE(Ddx.GefaehrdungE basisGefaehrdung)
            : base(basisGefaehrdung)
         {
            _gefaehrdung = basisGefaehrdung;
         }

         /// <summary>
         /// Typed counterpart of the base property; AddResult reads ExcelFields through it.
         /// </summary>
         public Ddx.GefaehrdungE BasisGefaehrdung
         {
            get { return _gefaehrdung; }
         }

         public void AddWA(double length, IList<WAusmass> ausmassList)
         {
            WAValues.Add(new WeightedWAValues(length, ausmassList));
         }

         /// <summary>
         /// Created on the first AddWA.
         /// </summary>
         private List<WeightedWAValues> WAValues
         {
            get
            {
               if (_waValues == null)
               {
                  _waValues = new List<WeightedWAValues>();
               }

               return _waValues;
            }
         }

         /// <summary>
         /// Scales each column's W values by that column's share of the total length and keeps
         /// Ausmass. Example: lengths 300 and 100 give a total of 400 and weights 0.75 and 0.25, so
         /// a pair (W 0.02, A 5) of the first column becomes (0.015, 5). Pairs of all columns are
         /// concatenated, not merged.
         /// </summary>
         protected override IList<WAusmass> WAusmassListBase()
         {
            List<WAusmass> waArray = new List<WAusmass>();

            double total = 0;
            foreach (WeightedWAValues wwaValues in _waValues)
            {
               total += wwaValues.Length;
            }

            foreach (WeightedWAValues wwaValues in _waValues)
            {
               double ww = wwaValues.Length / total;

               foreach (WAusmass dw in wwaValues.WaList)
               {
                  waArray.Add(new WAusmass(ww * dw.W, dw.Ausmass));
               }
            }

            return waArray;
         }
      }

      /// <summary>
      /// Writes the inputs of the successful columns into the result sheet. idx matches the
      /// positions in Input.Values because both loops walk Ddx.Default.InputFields in the same
      /// order.
      /// </summary>
      private void ExportInputs(IList<Input> inputs, Workbook wb)
      {
         int idx = 0;
         foreach (Ddx.InputField inpField in Ddx.Default.InputFields)
         {
            if (inpField is Ddx.ElementField)
            {
               List<object> row = new List<object>();
               row.Add(inpField.Description);
               row.Add(inpField.Unit);

               Ddx.ElementField elemField = (Ddx.ElementField)inpField;
               foreach (Input inp in inputs)
               {
                  row.Add(inp.Values[idx]);
               }

               int rowidx = int.Parse(elemField.Row);
               Field from = new Field(Ddx.Default.ResultDatasheet, rowidx, "A");
               // Row layout: description in A, unit in B, then one value per input; with 3 inputs
               // the range runs from A to Matrix.ColumnName(5).
               Field to = new Field(Ddx.Default.ResultDatasheet, rowidx, Matrix.ColumnName(inputs.Count + 2));
               wb.SetData<List<object>>(from, to, new List<object>[] { row });
            }
            else if (inpField is Ddx.ParameterField)
            {
               List<object> row = new List<object>();
               Ddx.ParameterField param = (Ddx.ParameterField)inpField;
               row.Add(param.Description);
               row.Add(param.Unit);
               // Parameter values are the same for every column, so only the first input's value
               // is written; inputs has at least one entry because CreateResult stops when no
               // column succeeded.
               row.Add(inputs[0].Values[idx]);

               Field from = Field.Create(Ddx.Default.ResultDatasheet, param.EngineCell);
               int r = from.RowIndex;
               // Only the row of the engine cell is kept; description, unit and value go into
               // columns A to C of the result sheet.
               from = new Field(Ddx.Default.ResultDatasheet, r, "A");
               Field to = new Field(from.Worksheet, r, "C");
               wb.SetData<List<object>>(from, to, new List<object>[] { row });
            }
            else
            {
               throw new NotImplementedException("Unhandled Field type " + inpField.GetType());
            }

            idx++;
         }
      }

      /// <summary>
      /// For each selected hazard, turns its combined pairs into a step curve via
      /// Stoerfall.GetTreppenkurve and writes the W and A lists into every configured result range
      /// and chart series. A missing series throws with a translated format message, which ends the
      /// export before the file is saved.
      /// </summary>
      private void ExportResult(IList<GefaehrdungInfoBasis> gefaehrdungen, Workbook wb)
      {
         foreach (GefaehrdungInfoBasis giBasis in gefaehrdungen)
         {
            if (!giBasis.Selected)
            {
               continue;
            }

            IList<WAusmass> waList = giBasis.WAusmassList();

            Stoerfall stoerfall = new Stoerfall();
            List<double> w;
            List<double> a;
            stoerfall.GetTreppenkurve(waList, 1e-20, 1e-20, null, out w, out a);

            foreach (Ddx.WAField waField in giBasis.BasisGefaehrdung.Results)
            {
               Field f = Field.Create(null, waField.WField);
               // The target ranges grow down from the configured start cells by the list lengths:
               // with 5 points the W range covers the start row and the four rows below it.
               Field t = new Field(f.Worksheet, f.RowIndex + w.Count - 1, f.ColumnIndex);
               Field f2 = Field.Create(null, waField.AField);
               Field t2 = new Field(f2.Worksheet, f2.RowIndex + a.Count - 1, f2.ColumnIndex);

               Range range = new Range(wb, f, t);
               Range range2 = new Range(wb, f2, t2);

               range.SetData<double>(w);
               range2.SetData<double>(a);
            }

            foreach (Diagram d in giBasis.BasisGefaehrdung.Diagrams)
            {
               Serie serie = wb.GetSerie(d.Worksheet, d.Title, d.Serie);
               if (serie == null)
               {
                  string s = string.Format(Translate("Ungueltige_Serie"), d.Worksheet, d.Title, d.Serie);
                  throw new InvalidOperationException(s);
               }

               serie.SetData<double>(w, a);
            }
         }
      }

      /// <summary>
      /// Wraps each configured hazard, all selected. Sum hazards get the list being filled, so they
      /// see every hazard once the loop has ended.
      /// </summary>
      private List<GefaehrdungInfoBasis> GetConfiguredGefaehrdungen()
      {
         var result = new List<GefaehrdungInfoBasis>();

         foreach (Ddx.GefaehrdungBasis gBasis in Ddx.Default.Gefaehrdungen)
         {
            GefaehrdungInfoBasis newGi;
            if (gBasis is Ddx.GefaehrdungE)
            {
               newGi = new GefaehrdungInfoE((Ddx.GefaehrdungE)gBasis);
            }
            else if (gBasis is Ddx.GefaehrdungS)
            {
               newGi = new GefaehrdungInfoS((Ddx.GefaehrdungS)gBasis, result);
            }
            else
            {
               throw new NotImplementedException("Unhandled Gefaehrdung " + gBasis.GetType());
            }

            newGi.Selected = true;
            result.Add(newGi);
         }

         return result;
      }

      /// <summary>
      /// Returns sorted 0-based sheet column indexes. Without the only-selected option it takes all
      /// sheet columns, the grid column count minus the four descriptive ones, so 10 grid columns
      /// give 0 to 5. With it, only selected grid columns whose background differs from _infoColor
      /// count, mapped back through Matrix.ColumnIndex of the header. The designer starts this
      /// checkbox checked and hidden.
      /// </summary>
      private List<int> GetSelectedColumns()
      {
         var result = new List<int>();
         if (!chkOnlySelColumns.Checked)
         {
            int maxcol = dgvElemente.Columns.Count - 4;
            for (int i = 0; i < maxcol; ++i)
            {
               result.Add(i);
            }
         }
         else
         {
            foreach (DataGridViewColumn clm in dgvElemente.SelectedColumns)
            {
               if (clm.DefaultCellStyle.BackColor != _infoColor)
               {
                  int excelcolidx = Matrix.ColumnIndex(clm.HeaderText);
                  result.Add(excelcolidx);
               }
            }
         }


         // Sorting keeps the engine runs and the exported columns in sheet order, whatever order
         // the user selected them in.
         result.Sort();
         return result;
      }

      #endregion

      #region Events

      /// <summary>
      /// Loading a file rebuilds the worksheet list and both grids; a cancelled dialog leaves
      /// everything unchanged.
      /// </summary>
      private void btnEingabe_Click(object sender, EventArgs e)
      {
         if (dlgOpenExcel.ShowDialog(this) != DialogResult.OK)
         {
            return;
         }

         this.txtEingabe.Text = dlgOpenExcel.FileName;
         UpdateWorksheets();
      }

      private void btnAusgabe_Click(object sender, EventArgs e)
      {
         if (dlgSave.ShowDialog(this) != DialogResult.OK)
         {
            return;
         }

         txtAusgabe.Text = dlgSave.FileName;
      }

      /// <summary>
      /// The wait cursor is restored in finally even if creation throws. Hazard infos are made anew
      /// on each click, so the results of an earlier run do not add up.
      /// </summary>
      private void btnCreate_Click(object sender, EventArgs e)
      {
         string path = txtAusgabe.Text;

         Cursor savedCursor = this.Cursor;
         try
         {
            this.Cursor = Cursors.WaitCursor;
            var gefaehrdungen = GetConfiguredGefaehrdungen();
            var columns = GetSelectedColumns();
            CreateResult(gefaehrdungen, _wb, (string)this.lstWorksheet.SelectedItem, columns, path);
         }
         finally
         {
            this.Cursor = savedCursor;
         }
      }

      private void lstWorksheet_SelectedIndexChanged(object sender, EventArgs e)
      {
         UpdateSheet();
      }

      /// <summary>
      /// Starts maximized with the parameter tab removed, so only the element tab is visible, and
      /// builds the grids before any workbook exists.
      /// </summary>
      private void WdgScreening_Load(object sender, EventArgs e)
      {
         WindowState = FormWindowState.Maximized;
         this.tabInput.TabPages.Remove(this.tpgParameter);
         UpdateSheet();

         UpdateGefahr();
      }

      /// <summary>
      /// Re-applies column visibility on each paint; SetVisible keeps this from setting Visible
      /// again and starting further repaints.
      /// </summary>
      private void dgvElemente_Paint(object sender, PaintEventArgs e)
      {
         ShowElemMetaCols();
      }

      private void dgvParameter_Paint(object sender, PaintEventArgs e)
      {
         ShowParamMetaCols();
      }

      private void chkShowElemMetaCols_CheckedChanged(object sender, EventArgs e)
      {
         ShowElemMetaCols();
      }

      private void chkShowParamMetaCols_CheckedChanged(object sender, EventArgs e)
      {
         ShowParamMetaCols();
      }

      #endregion
   }
}
