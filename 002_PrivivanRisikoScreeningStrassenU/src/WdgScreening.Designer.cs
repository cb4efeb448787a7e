namespace Privivan.Risiko.ScreeningStrassen.UI
{
   partial class WdgScreening
   {
      private System.ComponentModel.IContainer components = null;

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code

      private void InitializeComponent()
      {
         this.btnCreate = new System.Windows.Forms.Button();
         this.dgvElemente = new System.Windows.Forms.DataGridView();
         this.btnEingabe = new System.Windows.Forms.Button();
         this.txtEingabe = new System.Windows.Forms.TextBox();
         this.lblEingabe = new System.Windows.Forms.Label();
         this.dlgOpenExcel = new System.Windows.Forms.OpenFileDialog();
         this.dlgSave = new System.Windows.Forms.SaveFileDialog();
         this.lstWorksheet = new System.Windows.Forms.ComboBox();
         this.lblWorksheet = new System.Windows.Forms.Label();
         this.chkOnlySelColumns = new System.Windows.Forms.CheckBox();
         this.splitEinAusgabe = new System.Windows.Forms.SplitContainer();
         this.tabInput = new System.Windows.Forms.TabControl();
         this.tpgElemente = new System.Windows.Forms.TabPage();
         this.chkShowElemMetaCols = new System.Windows.Forms.CheckBox();
         this.tpgParameter = new System.Windows.Forms.TabPage();
         this.chkShowParamMetaCols = new System.Windows.Forms.CheckBox();
         this.dgvParameter = new System.Windows.Forms.DataGridView();
         this.lblGefahr = new System.Windows.Forms.Label();
         this.chkGefahr = new System.Windows.Forms.CheckBox();
         this.btnAusgabe = new System.Windows.Forms.Button();
         this.txtAusgabe = new System.Windows.Forms.TextBox();
         this.dgvGefahr = new System.Windows.Forms.DataGridView();
         this.lblAusgabe = new System.Windows.Forms.Label();
         ((System.ComponentModel.ISupportInitialize)(this.dgvElemente)).BeginInit();
         this.splitEinAusgabe.Panel1.SuspendLayout();
         this.splitEinAusgabe.Panel2.SuspendLayout();
         this.splitEinAusgabe.SuspendLayout();
         this.tabInput.SuspendLayout();
         this.tpgElemente.SuspendLayout();
         this.tpgParameter.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.dgvParameter)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.dgvGefahr)).BeginInit();
         this.SuspendLayout();
         // 
         // btnCreate
         // 
         this.btnCreate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.btnCreate.Location = new System.Drawing.Point(434, 39);
         this.btnCreate.Name = "btnCreate";
         this.btnCreate.Size = new System.Drawing.Size(75, 23);
         this.btnCreate.TabIndex = 0;
         this.btnCreate.Text = "Berechnen";
         this.btnCreate.UseVisualStyleBackColor = true;
         this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
         // 
         // dgvElemente
         // 
         this.dgvElemente.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                     | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.dgvElemente.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         this.dgvElemente.Location = new System.Drawing.Point(2, 27);
         this.dgvElemente.Name = "dgvElemente";
         this.dgvElemente.RowTemplate.Height = 18;
         this.dgvElemente.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullColumnSelect;
         this.dgvElemente.Size = new System.Drawing.Size(505, 261);
         this.dgvElemente.TabIndex = 1;
         this.dgvElemente.Paint += new System.Windows.Forms.PaintEventHandler(this.dgvElemente_Paint);
         // 
         // btnEingabe
         // 
         this.btnEingabe.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.btnEingabe.Image = global::Privivan.Risiko.ScreeningStrassen.UI.Properties.Resources.FileOpen;
         this.btnEingabe.Location = new System.Drawing.Point(487, 7);
         this.btnEingabe.Name = "btnEingabe";
         this.btnEingabe.Size = new System.Drawing.Size(22, 23);
         this.btnEingabe.TabIndex = 2;
         this.btnEingabe.UseVisualStyleBackColor = true;
         this.btnEingabe.Click += new System.EventHandler(this.btnEingabe_Click);
         // 
         // txtEingabe
         // 
         this.txtEingabe.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.txtEingabe.Location = new System.Drawing.Point(78, 8);
         this.txtEingabe.Name = "txtEingabe";
         this.txtEingabe.Size = new System.Drawing.Size(409, 20);
         this.txtEingabe.TabIndex = 3;
         // 
         // lblEingabe
         // 
         this.lblEingabe.AutoSize = true;
         this.lblEingabe.Location = new System.Drawing.Point(3, 11);
         this.lblEingabe.Name = "lblEingabe";
         this.lblEingabe.Size = new System.Drawing.Size(69, 13);
         this.lblEingabe.TabIndex = 4;
         this.lblEingabe.Text = "Eingabedatei";
         // 
         // dlgOpenExcel
         // 
         this.dlgOpenExcel.Filter = "*.xls | *.xls";
         // 
         // dlgSave
         // 
         this.dlgSave.Filter = "*.xls|*.xls";
         // 
         // lstWorksheet
         // 
         this.lstWorksheet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.lstWorksheet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.lstWorksheet.FormattingEnabled = true;
         this.lstWorksheet.Location = new System.Drawing.Point(145, 34);
         this.lstWorksheet.Name = "lstWorksheet";
         this.lstWorksheet.Size = new System.Drawing.Size(342, 21);
         this.lstWorksheet.TabIndex = 8;
         this.lstWorksheet.SelectedIndexChanged += new System.EventHandler(this.lstWorksheet_SelectedIndexChanged);
         // 
         // lblWorksheet
         // 
         this.lblWorksheet.AutoSize = true;
         this.lblWorksheet.Location = new System.Drawing.Point(75, 37);
         this.lblWorksheet.Name = "lblWorksheet";
         this.lblWorksheet.Size = new System.Drawing.Size(68, 13);
         this.lblWorksheet.TabIndex = 9;
         this.lblWorksheet.Text = "Tabellenblatt";
         // 
         // chkOnlySelColumns
         // 
         this.chkOnlySelColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.chkOnlySelColumns.AutoSize = true;
         this.chkOnlySelColumns.Checked = true;
         this.chkOnlySelColumns.CheckState = System.Windows.Forms.CheckState.Checked;
         this.chkOnlySelColumns.Location = new System.Drawing.Point(238, 36);
         this.chkOnlySelColumns.Name = "chkOnlySelColumns";
         this.chkOnlySelColumns.Size = new System.Drawing.Size(147, 17);
         this.chkOnlySelColumns.TabIndex = 10;
         this.chkOnlySelColumns.Text = "Nur_selektierte_Elemente";
         this.chkOnlySelColumns.UseVisualStyleBackColor = true;
         this.chkOnlySelColumns.Visible = false;
         // 
         // splitEinAusgabe
         // 
         this.splitEinAusgabe.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                     | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.splitEinAusgabe.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
         this.splitEinAusgabe.Location = new System.Drawing.Point(5, 5);
         this.splitEinAusgabe.Name = "splitEinAusgabe";
         this.splitEinAusgabe.Orientation = System.Windows.Forms.Orientation.Horizontal;
         // 
         // splitEinAusgabe.Panel1
         // 
         this.splitEinAusgabe.Panel1.Controls.Add(this.tabInput);
         this.splitEinAusgabe.Panel1.Controls.Add(this.btnEingabe);
         this.splitEinAusgabe.Panel1.Controls.Add(this.lstWorksheet);
         this.splitEinAusgabe.Panel1.Controls.Add(this.txtEingabe);
         this.splitEinAusgabe.Panel1.Controls.Add(this.lblEingabe);
         this.splitEinAusgabe.Panel1.Controls.Add(this.lblWorksheet);
         // 
         // splitEinAusgabe.Panel2
         // 
         this.splitEinAusgabe.Panel2.Controls.Add(this.lblGefahr);
         this.splitEinAusgabe.Panel2.Controls.Add(this.chkGefahr);
         this.splitEinAusgabe.Panel2.Controls.Add(this.btnCreate);
         this.splitEinAusgabe.Panel2.Controls.Add(this.chkOnlySelColumns);
         this.splitEinAusgabe.Panel2.Controls.Add(this.btnAusgabe);
         this.splitEinAusgabe.Panel2.Controls.Add(this.txtAusgabe);
         this.splitEinAusgabe.Panel2.Controls.Add(this.dgvGefahr);
         this.splitEinAusgabe.Panel2.Controls.Add(this.lblAusgabe);
         this.splitEinAusgabe.Size = new System.Drawing.Size(515, 454);
         this.splitEinAusgabe.SplitterDistance = 381;
         this.splitEinAusgabe.TabIndex = 11;
         // 
         // tabInput
         // 
         this.tabInput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                     | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.tabInput.Controls.Add(this.tpgElemente);
         this.tabInput.Controls.Add(this.tpgParameter);
         this.tabInput.Location = new System.Drawing.Point(0, 61);
         this.tabInput.Name = "tabInput";
         this.tabInput.SelectedIndex = 0;
         this.tabInput.Size = new System.Drawing.Size(515, 317);
         this.tabInput.TabIndex = 10;
         // 
         // tpgElemente
         // 
         this.tpgElemente.Controls.Add(this.chkShowElemMetaCols);
         this.tpgElemente.Controls.Add(this.dgvElemente);
         this.tpgElemente.Location = new System.Drawing.Point(4, 22);
         this.tpgElemente.Name = "tpgElemente";
         this.tpgElemente.Padding = new System.Windows.Forms.Padding(3);
         this.tpgElemente.Size = new System.Drawing.Size(507, 291);
         this.tpgElemente.TabIndex = 0;
         this.tpgElemente.Text = "Elemente";
         this.tpgElemente.UseVisualStyleBackColor = true;
         // 
         // chkShowElemMetaCols
         // 
         this.chkShowElemMetaCols.AutoSize = true;
         this.chkShowElemMetaCols.Location = new System.Drawing.Point(2, 4);
         this.chkShowElemMetaCols.Name = "chkShowElemMetaCols";
         this.chkShowElemMetaCols.Size = new System.Drawing.Size(189, 17);
         this.chkShowElemMetaCols.TabIndex = 2;
         this.chkShowElemMetaCols.Text = "Beschreibungskolonnen_anzeigen";
         this.chkShowElemMetaCols.UseVisualStyleBackColor = true;
         this.chkShowElemMetaCols.Visible = false;
         this.chkShowElemMetaCols.CheckedChanged += new System.EventHandler(this.chkShowElemMetaCols_CheckedChanged);
         // 
         // tpgParameter
         // 
         this.tpgParameter.Controls.Add(this.chkShowParamMetaCols);
         this.tpgParameter.Controls.Add(this.dgvParameter);
         this.tpgParameter.Location = new System.Drawing.Point(4, 22);
         this.tpgParameter.Name = "tpgParameter";
         this.tpgParameter.Padding = new System.Windows.Forms.Padding(3);
         this.tpgParameter.Size = new System.Drawing.Size(507, 291);
         this.tpgParameter.TabIndex = 1;
         this.tpgParameter.Text = "Methodische_Parameter";
         this.tpgParameter.UseVisualStyleBackColor = true;
         // 
         // chkShowParamMetaCols
         // 
         this.chkShowParamMetaCols.AutoSize = true;
         this.chkShowParamMetaCols.Location = new System.Drawing.Point(2, 3);
         this.chkShowParamMetaCols.Name = "chkShowParamMetaCols";
         this.chkShowParamMetaCols.Size = new System.Drawing.Size(189, 17);
         this.chkShowParamMetaCols.TabIndex = 3;
         this.chkShowParamMetaCols.Text = "Beschreibungskolonnen_anzeigen";
         this.chkShowParamMetaCols.UseVisualStyleBackColor = true;
         this.chkShowParamMetaCols.CheckedChanged += new System.EventHandler(this.chkShowParamMetaCols_CheckedChanged);
         // 
         // dgvParameter
         // 
         this.dgvParameter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                     | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.dgvParameter.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         this.dgvParameter.Location = new System.Drawing.Point(2, 26);
         this.dgvParameter.Name = "dgvParameter";
         this.dgvParameter.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullColumnSelect;
         this.dgvParameter.Size = new System.Drawing.Size(505, 262);
         this.dgvParameter.TabIndex = 2;
         this.dgvParameter.Paint += new System.Windows.Forms.PaintEventHandler(this.dgvParameter_Paint);
         // 
         // lblGefahr
         // 
         this.lblGefahr.AutoSize = true;
         this.lblGefahr.Location = new System.Drawing.Point(7, 47);
         this.lblGefahr.Name = "lblGefahr";
         this.lblGefahr.Size = new System.Drawing.Size(81, 13);
         this.lblGefahr.TabIndex = 13;
         this.lblGefahr.Text = "Gefaehrdungen";
         this.lblGefahr.Visible = false;
         // 
         // chkGefahr
         // 
         this.chkGefahr.AutoSize = true;
         this.chkGefahr.ForeColor = System.Drawing.SystemColors.Info;
         this.chkGefahr.Location = new System.Drawing.Point(65, 39);
         this.chkGefahr.Name = "chkGefahr";
         this.chkGefahr.Size = new System.Drawing.Size(177, 17);
         this.chkGefahr.TabIndex = 12;
         this.chkGefahr.Text = "Nur_selektierte_Gefaehrdungen";
         this.chkGefahr.UseVisualStyleBackColor = true;
         this.chkGefahr.Visible = false;
         // 
         // btnAusgabe
         // 
         this.btnAusgabe.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.btnAusgabe.Image = global::Privivan.Risiko.ScreeningStrassen.UI.Properties.Resources.FileOpen;
         this.btnAusgabe.Location = new System.Drawing.Point(487, 12);
         this.btnAusgabe.Name = "btnAusgabe";
         this.btnAusgabe.Size = new System.Drawing.Size(22, 23);
         this.btnAusgabe.TabIndex = 5;
         this.btnAusgabe.UseVisualStyleBackColor = true;
         this.btnAusgabe.Click += new System.EventHandler(this.btnAusgabe_Click);
         // 
         // txtAusgabe
         // 
         this.txtAusgabe.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.txtAusgabe.Location = new System.Drawing.Point(78, 13);
         this.txtAusgabe.Name = "txtAusgabe";
         this.txtAusgabe.Size = new System.Drawing.Size(409, 20);
         this.txtAusgabe.TabIndex = 6;
         // 
         // dgvGefahr
         // 
         this.dgvGefahr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.dgvGefahr.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         this.dgvGefahr.Location = new System.Drawing.Point(90, 39);
         this.dgvGefahr.Name = "dgvGefahr";
         this.dgvGefahr.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
         this.dgvGefahr.Size = new System.Drawing.Size(282, 23);
         this.dgvGefahr.TabIndex = 11;
         this.dgvGefahr.Visible = false;
         // 
         // lblAusgabe
         // 
         this.lblAusgabe.AutoSize = true;
         this.lblAusgabe.Location = new System.Drawing.Point(3, 16);
         this.lblAusgabe.Name = "lblAusgabe";
         this.lblAusgabe.Size = new System.Drawing.Size(72, 13);
         this.lblAusgabe.TabIndex = 7;
         this.lblAusgabe.Text = "Ausgabedatei";
         // 
         // WdgScreening
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(526, 463);
         this.Controls.Add(this.splitEinAusgabe);
         this.Name = "WdgScreening";
         this.Text = "HA_Rechner";
         this.Load += new System.EventHandler(this.WdgScreening_Load);
         ((System.ComponentModel.ISupportInitialize)(this.dgvElemente)).EndInit();
         this.splitEinAusgabe.Panel1.ResumeLayout(false);
         this.splitEinAusgabe.Panel1.PerformLayout();
         this.splitEinAusgabe.Panel2.ResumeLayout(false);
         this.splitEinAusgabe.Panel2.PerformLayout();
         this.splitEinAusgabe.ResumeLayout(false);
         this.tabInput.ResumeLayout(false);
         this.tpgElemente.ResumeLayout(false);
         this.tpgElemente.PerformLayout();
         this.tpgParameter.ResumeLayout(false);
         this.tpgParameter.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.dgvParameter)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.dgvGefahr)).EndInit();
         this.ResumeLayout(false);

      }

      #endregion

      private System.Windows.Forms.Button btnCreate;
      private System.Windows.Forms.DataGridView dgvElemente;
      private System.Windows.Forms.Button btnEingabe;
      private System.Windows.Forms.TextBox txtEingabe;
      private System.Windows.Forms.Label lblEingabe;
      private System.Windows.Forms.OpenFileDialog dlgOpenExcel;
      private System.Windows.Forms.SaveFileDialog dlgSave;
      private System.Windows.Forms.ComboBox lstWorksheet;
      private System.Windows.Forms.Label lblWorksheet;
      private System.Windows.Forms.CheckBox chkOnlySelColumns;
      private System.Windows.Forms.SplitContainer splitEinAusgabe;
      private System.Windows.Forms.DataGridView dgvGefahr;
      private System.Windows.Forms.CheckBox chkGefahr;
      private System.Windows.Forms.Label lblGefahr;
      private System.Windows.Forms.TabControl tabInput;
      private System.Windows.Forms.TabPage tpgElemente;
      private System.Windows.Forms.TabPage tpgParameter;
      private System.Windows.Forms.DataGridView dgvParameter;
      private System.Windows.Forms.CheckBox chkShowElemMetaCols;
      private System.Windows.Forms.CheckBox chkShowParamMetaCols;
      private System.Windows.Forms.Label lblAusgabe;
      private System.Windows.Forms.Button btnAusgabe;
      private System.Windows.Forms.TextBox txtAusgabe;
   }
}
