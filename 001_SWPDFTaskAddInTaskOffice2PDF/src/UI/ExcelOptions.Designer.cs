namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    partial class ExcelOptions
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code
        private System.Windows.Forms.CheckBox ExcelIgnorePrintAreacheckBox;
        private System.Windows.Forms.Label SlideSelection_text;
        private System.Windows.Forms.RadioButton ExcelSheetRangeradioButton;
        private System.Windows.Forms.RadioButton ExcelAllSheetsradioButton;
        private System.Windows.Forms.CheckBox ExcelDocProp_checkBox;
        private System.Windows.Forms.Label To_text;
        private System.Windows.Forms.NumericUpDown ExcelSpecPageEndUPDown;
        private System.Windows.Forms.NumericUpDown ExcelSpecPageStartUPDown;
        private System.Windows.Forms.CheckBox ExcelAllowUserChangeRadioButton;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private void InitializeComponent()
        {
            this.To_text = new System.Windows.Forms.Label();
            this.ExcelSpecPageEndUPDown = new System.Windows.Forms.NumericUpDown();
            this.ExcelSpecPageStartUPDown = new System.Windows.Forms.NumericUpDown();
            this.ExcelDocProp_checkBox = new System.Windows.Forms.CheckBox();
            this.ExcelIgnorePrintAreacheckBox = new System.Windows.Forms.CheckBox();
            this.ExcelAllSheetsradioButton = new System.Windows.Forms.RadioButton();
            this.SlideSelection_text = new System.Windows.Forms.Label();
            this.ExcelSheetRangeradioButton = new System.Windows.Forms.RadioButton();
            this.ExcelAllowUserChangeRadioButton = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.ExcelSpecPageEndUPDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ExcelSpecPageStartUPDown)).BeginInit();
            this.SuspendLayout();
            // 
            // To_text
            // 
            this.To_text.AutoSize = true;
            this.To_text.Location = new System.Drawing.Point(216, 68);
            this.To_text.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.To_text.Name = "To_text";
            this.To_text.Size = new System.Drawing.Size(24, 15);
            this.To_text.TabIndex = 23;
            this.To_text.Text = "To:";
            // 
            // ExcelSpecPageEndUPDown
            // 
            this.ExcelSpecPageEndUPDown.Location = new System.Drawing.Point(252, 62);
            this.ExcelSpecPageEndUPDown.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.ExcelSpecPageEndUPDown.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.ExcelSpecPageEndUPDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.ExcelSpecPageEndUPDown.Name = "ExcelSpecPageEndUPDown";
            this.ExcelSpecPageEndUPDown.Size = new System.Drawing.Size(60, 23);
            this.ExcelSpecPageEndUPDown.TabIndex = 22;
            this.ExcelSpecPageEndUPDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.ExcelSpecPageEndUPDown.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ExcelSpecPageStartUPDown_KeyPress);
            // 
            // ExcelSpecPageStartUPDown
            // 
            this.ExcelSpecPageStartUPDown.Location = new System.Drawing.Point(147, 62);
            this.ExcelSpecPageStartUPDown.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.ExcelSpecPageStartUPDown.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.ExcelSpecPageStartUPDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.ExcelSpecPageStartUPDown.Name = "ExcelSpecPageStartUPDown";
            this.ExcelSpecPageStartUPDown.Size = new System.Drawing.Size(60, 23);
            this.ExcelSpecPageStartUPDown.TabIndex = 21;
            this.ExcelSpecPageStartUPDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.ExcelSpecPageStartUPDown.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ExcelSpecPageStartUPDown_KeyPress);
            // 
            // ExcelDocProp_checkBox
            // 
            this.ExcelDocProp_checkBox.AutoSize = true;
            this.ExcelDocProp_checkBox.Location = new System.Drawing.Point(13, 95);
            this.ExcelDocProp_checkBox.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.ExcelDocProp_checkBox.Name = "ExcelDocProp_checkBox";
            this.ExcelDocProp_checkBox.Size = new System.Drawing.Size(138, 19);
            this.ExcelDocProp_checkBox.TabIndex = 14;
            this.ExcelDocProp_checkBox.Text = "&Document Properties";
            this.ExcelDocProp_checkBox.UseVisualStyleBackColor = true;
            // 
            // ExcelIgnorePrintAreacheckBox
            // 
            this.ExcelIgnorePrintAreacheckBox.AutoSize = true;
            this.ExcelIgnorePrintAreacheckBox.Location = new System.Drawing.Point(13, 119);
            this.ExcelIgnorePrintAreacheckBox.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.ExcelIgnorePrintAreacheckBox.Name = "ExcelIgnorePrintAreacheckBox";
            this.ExcelIgnorePrintAreacheckBox.Size = new System.Drawing.Size(208, 19);
            this.ExcelIgnorePrintAreacheckBox.TabIndex = 20;
            this.ExcelIgnorePrintAreacheckBox.Text = "&Ignore Print Areas in sheets if exist.";
            this.ExcelIgnorePrintAreacheckBox.UseVisualStyleBackColor = true;
            // 
            // ExcelAllSheetsradioButton
            // 
            this.ExcelAllSheetsradioButton.AutoSize = true;
            this.ExcelAllSheetsradioButton.Location = new System.Drawing.Point(24, 40);
            this.ExcelAllSheetsradioButton.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.ExcelAllSheetsradioButton.Name = "ExcelAllSheetsradioButton";
            this.ExcelAllSheetsradioButton.Size = new System.Drawing.Size(172, 19);
            this.ExcelAllSheetsradioButton.TabIndex = 15;
            this.ExcelAllSheetsradioButton.TabStop = true;
            this.ExcelAllSheetsradioButton.Text = "&All Sheets/ Entire Workbook";
            this.ExcelAllSheetsradioButton.UseVisualStyleBackColor = true;
            // 
            // SlideSelection_text
            // 
            this.SlideSelection_text.AutoSize = true;
            this.SlideSelection_text.Location = new System.Drawing.Point(10, 15);
            this.SlideSelection_text.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.SlideSelection_text.Name = "SlideSelection_text";
            this.SlideSelection_text.Size = new System.Drawing.Size(87, 15);
            this.SlideSelection_text.TabIndex = 18;
            this.SlideSelection_text.Text = "Sheet Selection";
            // 
            // ExcelSheetRangeradioButton
            // 
            this.ExcelSheetRangeradioButton.AutoSize = true;
            this.ExcelSheetRangeradioButton.Location = new System.Drawing.Point(24, 65);
            this.ExcelSheetRangeradioButton.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.ExcelSheetRangeradioButton.Name = "ExcelSheetRangeradioButton";
            this.ExcelSheetRangeradioButton.Size = new System.Drawing.Size(101, 19);
            this.ExcelSheetRangeradioButton.TabIndex = 17;
            this.ExcelSheetRangeradioButton.TabStop = true;
            this.ExcelSheetRangeradioButton.Text = "&Sheet(s) From:";
            this.ExcelSheetRangeradioButton.UseVisualStyleBackColor = true;
            // 
            // ExcelAllowUserChangeRadioButton
            // 
            this.ExcelAllowUserChangeRadioButton.AutoSize = true;
            this.ExcelAllowUserChangeRadioButton.Location = new System.Drawing.Point(13, 143);
            this.ExcelAllowUserChangeRadioButton.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.ExcelAllowUserChangeRadioButton.Name = "ExcelAllowUserChangeRadioButton";
            this.ExcelAllowUserChangeRadioButton.Size = new System.Drawing.Size(217, 19);
            this.ExcelAllowUserChangeRadioButton.TabIndex = 24;
            this.ExcelAllowUserChangeRadioButton.Text = "A&llow user to change export settings";
            this.ExcelAllowUserChangeRadioButton.UseVisualStyleBackColor = true;
            // 
            // ExcelOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.ExcelAllowUserChangeRadioButton);
            this.Controls.Add(this.To_text);
            this.Controls.Add(this.ExcelSpecPageEndUPDown);
            this.Controls.Add(this.ExcelSpecPageStartUPDown);
            this.Controls.Add(this.ExcelDocProp_checkBox);
            this.Controls.Add(this.ExcelIgnorePrintAreacheckBox);
            this.Controls.Add(this.ExcelAllSheetsradioButton);
            this.Controls.Add(this.SlideSelection_text);
            this.Controls.Add(this.ExcelSheetRangeradioButton);
            this.Margin = new System.Windows.Forms.Padding(2, 4, 2, 4);
            this.Name = "ExcelOptions";
            this.Size = new System.Drawing.Size(354, 182);
            ((System.ComponentModel.ISupportInitialize)(this.ExcelSpecPageEndUPDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ExcelSpecPageStartUPDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
