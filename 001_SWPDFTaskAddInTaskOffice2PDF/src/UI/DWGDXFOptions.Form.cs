/*
 * A WinForms setup page for a vault task that collects DWG/DXF-to-PDF options: which sheets to
 * print, the paper size (standard or custom), which version of referenced files to use, and
 * whether users may change each of these. Check-changed handlers keep controls enabled or disabled
 * to match the choices above them. The override checkbox gates the sheet and paper groups and then
 * re-runs the size-mode handlers. Both StoreData overloads copy the control state into the task
 * under fixed "Office2PDF_..." keys. AddPrintStandart fills the standard-size list and reselects
 * the entry matching a stored size, so the standart_size and custom_size_* fields must already
 * hold that stored size before it runs.
 */
using EPDM.Interop.epdm;
using System;
using System.Windows.Forms;

namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    public partial class DWGDXFOptions : TaskSetupPage
    {
        #region Form Fields and Methods
        /// <summary>
        /// Adds a size entry and, unless told not to, a second entry with width and height swapped.
        /// For example, (name, 0, 210, 297) adds 210×297 and 297×210. If standart_size is true and
        /// the stored size is unit 0, width 297, height 210, the second entry gets selected. The
        /// comparisons use exact double equality, and for a square size both entries match, so the
        /// later one stays selected.
        /// </summary>
        private void AddPrintStandart(string name, int unit_index, double width, double height, bool bAddReverseEntry = true)
        {
            int index = standart_size_comboBox.Items.Add(new StandartItem(name, unit_index, width, height));
            if (standart_size && unit_index == custom_size_unit && width == custom_size_width && height == custom_size_height)
            {
                standart_size_comboBox.SelectedIndex = index;
            }

            if (bAddReverseEntry)
            {
                index = standart_size_comboBox.Items.Add(new StandartItem(name, unit_index, height, width));
                if (standart_size && unit_index == custom_size_unit && height == custom_size_width && width == custom_size_height)
                {
                    standart_size_comboBox.SelectedIndex = index;
                }
            }

        }
        /// <summary>
        /// Caches the vault from the command the first time it runs. Nothing is written when
        /// mpoExtra is not an IEdmTaskProperties, because the "as" cast then yields null.
        /// </summary>
        internal void StoreData(ref EdmCmd poCmd)
        {
            if (m_vault is null)
                m_vault = (IEdmVault11)poCmd.mpoVault;
            IEdmTaskProperties props = poCmd.mpoExtra as IEdmTaskProperties;
            if (props is null)
                return;

            props.SetValEx("Office2PDF_DWGOverrideSettings", override_checkBox.Checked);
            props.SetValEx("Office2PDF_DWGAllPage", radioAllPages.Checked);
            props.SetValEx("Office2PDF_DWGSpecPage", SpecificRadioButton.Checked);
            props.SetValEx("Office2PDF_DWGAllowUserSheet", AllowUserSheetRadioButton.Checked);
            props.SetValEx("Office2PDF_DWGAllowUserPaper", AllowUserPaperRadioButton.Checked);
            props.SetValEx("Office2PDF_DWGAllowUserRef", AllowUserRefRadioButton.Checked);
            props.SetValEx("Office2PDF_DWGDocProp", Doc_checkBox.Checked);
            props.SetValEx("Office2PDF_DWGCustmSize", CustomButton.Checked);
            props.SetValEx("Office2PDF_DWGStandartSize", StandartButton.Checked);
            props.SetValEx("Office2PDF_Ver_AsBuilt", radioButton_Ref_Version.Checked);
            props.SetValEx("Office2PDF_Latest_Ver", radioButton_Lat_Ver.Checked);
            // In standard mode the unit, height and width come from the selected list item, not
            // the text boxes, and the item's text is also saved as the paper size index. This
            // needs an item to be selected: with none, the cast gives null and reading its fields
            // throws.
            if (StandartButton.Checked)
            {
                StandartItem item = (StandartItem)standart_size_comboBox.SelectedItem;
                props.SetValEx("Office2PDF_DWGCustmSizeUnit", item.unit_index.ToString());
                props.SetValEx("Office2PDF_DWGCustmSizeHeight", item.height.ToString());
                props.SetValEx("Office2PDF_DWGCustmSizeWidth", item.width.ToString());
                props.SetValEx("Office2PDF_StandardPaperSizeIndex", item.ToString());
            }
            else
            {
                // In custom mode the height and width are stored as the raw text typed in, without
                // parsing; only the unit comes from the unit list item.
                UnitItem item = (UnitItem)Unit_comboBox.SelectedItem;
                props.SetValEx("Office2PDF_DWGCustmSizeUnit", item.unit_index.ToString());
                props.SetValEx("Office2PDF_DWGCustmSizeHeight", Height_text.Text);
                props.SetValEx("Office2PDF_DWGCustmSizeWidth", width_text.Text);
            }
            props.SetValEx("Office2PDF_DWGNamedSheet", Named_Sheet_text.Text);
        }


        /// <summary>
        /// Writes the same settings onto a task instance instead of task properties, and does
        /// nothing when given null.
        /// </summary>
        internal void StoreData(IEdmTaskInstance mpoExtra)
        {
            if (mpoExtra is null)
                return;

            mpoExtra.SetValEx("Office2PDF_DWGOverrideSettings", override_checkBox.Checked);
            mpoExtra.SetValEx("Office2PDF_DWGAllPage", radioAllPages.Checked);
            mpoExtra.SetValEx("Office2PDF_DWGSpecPage", SpecificRadioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_DWGAllowUserSheet", AllowUserSheetRadioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_DWGAllowUserPaper", AllowUserPaperRadioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_DWGAllowUserRef", AllowUserRefRadioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_DWGDocProp", Doc_checkBox.Checked);
            mpoExtra.SetValEx("Office2PDF_DWGCustmSize", CustomButton.Checked);
            mpoExtra.SetValEx("Office2PDF_DWGStandartSize", StandartButton.Checked);
            mpoExtra.SetValEx("Office2PDF_Latest_Ver", radioButton_Lat_Ver.Checked);
            mpoExtra.SetValEx("Office2PDF_Ver_AsBuilt", radioButton_Ref_Version.Checked);
            mpoExtra.SetValEx("Office2PDF_DWGAllowUserRef", AllowUserRefRadioButton.Checked);
            if (StandartButton.Checked)
            {
                StandartItem item = (StandartItem)standart_size_comboBox.SelectedItem;
                mpoExtra.SetValEx("Office2PDF_DWGCustmSizeUnit", item.unit_index.ToString());
                mpoExtra.SetValEx("Office2PDF_DWGCustmSizeHeight", item.height.ToString());
                mpoExtra.SetValEx("Office2PDF_DWGCustmSizeWidth", item.width.ToString());
                mpoExtra.SetValEx("Office2PDF_StandardPaperSizeIndex", item.ToString());
            }
            else
            {
                UnitItem item = (UnitItem)Unit_comboBox.SelectedItem;
                mpoExtra.SetValEx("Office2PDF_DWGCustmSizeUnit", item.unit_index.ToString());
                mpoExtra.SetValEx("Office2PDF_DWGCustmSizeHeight", Height_text.Text);
                mpoExtra.SetValEx("Office2PDF_DWGCustmSizeWidth", width_text.Text);
            }
            mpoExtra.SetValEx("Office2PDF_DWGNamedSheet", Named_Sheet_text.Text);
        }
        /// <summary>
        /// Custom and Standard sit in the same group box, so checking one unchecks the other, and
        /// both handlers run on each switch.
        /// </summary>
        private void CustomButton_CheckedChanged(object sender, System.EventArgs e)
        {
            width_text.Enabled = CustomButton.Checked;
            Height_text.Enabled = CustomButton.Checked;
            Unit_comboBox.Enabled = CustomButton.Checked;
            width_label.Enabled = CustomButton.Checked;
            height_label.Enabled = CustomButton.Checked;
            unit_label.Enabled = CustomButton.Checked;
        }

        private void StandartButton_CheckedChanged(object sender, System.EventArgs e)
        {
            standart_size_comboBox.Enabled = StandartButton.Checked;
        }

        /// <summary>
        /// The two handlers ignore their arguments, so passing null is enough to bring the size
        /// controls' own Enabled flags back in line with the current radio choice once the groups
        /// are switched on.
        /// </summary>
        private void override_checkBox_CheckedChanged(object sender, System.EventArgs e)
        {
            PaperSize_groupBox.Enabled = override_checkBox.Checked;
            Sheet_groupBox.Enabled = override_checkBox.Checked;
            StandartButton.Enabled = override_checkBox.Checked;
            CustomButton.Enabled = override_checkBox.Checked;
            Doc_checkBox.Enabled = override_checkBox.Checked;
            radioAllPages.Enabled = override_checkBox.Checked;
            SpecificRadioButton.Enabled = override_checkBox.Checked;
            AllowUserSheetRadioButton.Enabled = override_checkBox.Checked;
            AllowUserPaperRadioButton.Enabled = override_checkBox.Checked;
            CustomButton_CheckedChanged(null,null);
            StandartButton_CheckedChanged(null, null);
        }
        public bool Allow_UserSheet { get; set; }
        public bool Allow_UserPaper { get; set; }
        public bool Allow_UserRef { get; set; }
        private void DWGDXFOptions_Load(object sender, EventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// The sheet name box is usable only while the named-sheet option is checked.
        /// </summary>
        private void SpecificRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            Named_Sheet_text.Enabled = SpecificRadioButton.Checked;
        }

        /// <summary>
        /// Releases the designer component container along with the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Builds the controls with the sheet and paper groups disabled and the document-properties
        /// box hidden. They stay that way until the override checkbox changes, and layout stays
        /// suspended until every control has been added.
        /// </summary>
        private void InitializeComponent()
        {
            this.radioAllPages = new RadioButton();
            this.override_checkBox = new CheckBox();
            this.Doc_checkBox = new CheckBox();
            this.SpecificRadioButton = new RadioButton();
            this.AllowUserSheetRadioButton = new CheckBox();
            this.Named_Sheet_text = new TextBox();
            this.Sheet_groupBox = new GroupBox();
            this.PaperSize_groupBox = new GroupBox();
            this.AllowUserPaperRadioButton = new CheckBox();
            this.Unit_comboBox = new ComboBox();
            this.unit_label = new Label();
            this.Height_text = new TextBox();
            this.height_label = new Label();
            this.width_text = new TextBox();
            this.width_label = new Label();
            this.standart_size_comboBox = new ComboBox();
            this.CustomButton = new RadioButton();
            this.StandartButton = new RadioButton();
            this.SrcFileRef_groupBox = new GroupBox();
            this.AllowUserRefRadioButton = new CheckBox();
            this.radioButton_Lat_Ver = new RadioButton();
            this.radioButton_Ref_Version = new RadioButton();
            this.Sheet_groupBox.SuspendLayout();
            this.PaperSize_groupBox.SuspendLayout();
            this.SrcFileRef_groupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // radioAllPages
            // 
            this.radioAllPages.AutoSize = true;
            this.radioAllPages.Enabled = false;
            this.radioAllPages.Location = new System.Drawing.Point(6, 23);
            this.radioAllPages.Margin = new Padding(2, 3, 2, 3);
            this.radioAllPages.Name = "radioAllPages";
            this.radioAllPages.Size = new System.Drawing.Size(76, 19);
            this.radioAllPages.TabIndex = 18;
            this.radioAllPages.TabStop = true;
            this.radioAllPages.Text = "All Sheets";
            this.radioAllPages.UseVisualStyleBackColor = true;
            // 
            // override_checkBox
            // 
            this.override_checkBox.AutoSize = true;
            this.override_checkBox.Location = new System.Drawing.Point(12, 16);
            this.override_checkBox.Margin = new Padding(2, 3, 2, 3);
            this.override_checkBox.Name = "override_checkBox";
            this.override_checkBox.Size = new System.Drawing.Size(212, 19);
            this.override_checkBox.TabIndex = 16;
            this.override_checkBox.Text = "Override current DraftSight settings";
            this.override_checkBox.UseVisualStyleBackColor = true;
            this.override_checkBox.CheckedChanged += new EventHandler(this.override_checkBox_CheckedChanged);
            // 
            // Doc_checkBox
            // 
            this.Doc_checkBox.AutoSize = true;
            this.Doc_checkBox.Enabled = false;
            this.Doc_checkBox.Location = new System.Drawing.Point(288, 16);
            this.Doc_checkBox.Margin = new Padding(2, 3, 2, 3);
            this.Doc_checkBox.Name = "Doc_checkBox";
            this.Doc_checkBox.Size = new System.Drawing.Size(138, 19);
            this.Doc_checkBox.TabIndex = 17;
            this.Doc_checkBox.Text = "&Document Properties";
            this.Doc_checkBox.UseVisualStyleBackColor = true;
            this.Doc_checkBox.Visible = false;
            // 
            // SpecificRadioButton
            // 
            this.SpecificRadioButton.AutoSize = true;
            this.SpecificRadioButton.Enabled = false;
            this.SpecificRadioButton.Location = new System.Drawing.Point(6, 50);
            this.SpecificRadioButton.Margin = new Padding(2, 3, 2, 3);
            this.SpecificRadioButton.Name = "SpecificRadioButton";
            this.SpecificRadioButton.Size = new System.Drawing.Size(109, 19);
            this.SpecificRadioButton.TabIndex = 20;
            this.SpecificRadioButton.TabStop = true;
            this.SpecificRadioButton.Text = "Named Sheet(s)";
            this.SpecificRadioButton.UseVisualStyleBackColor = true;
            this.SpecificRadioButton.CheckedChanged += new EventHandler(this.SpecificRadioButton_CheckedChanged);
            // 
            // AllowUserSheetRadioButton
            // 
            this.AllowUserSheetRadioButton.AutoSize = true;
            this.AllowUserSheetRadioButton.Enabled = false;
            this.AllowUserSheetRadioButton.Location = new System.Drawing.Point(6, 77);
            this.AllowUserSheetRadioButton.Margin = new Padding(2, 3, 2, 3);
            this.AllowUserSheetRadioButton.Name = "AllowUserSheetRadioButton";
            this.AllowUserSheetRadioButton.Size = new System.Drawing.Size(181, 19);
            this.AllowUserSheetRadioButton.TabIndex = 19;
            this.AllowUserSheetRadioButton.Text = "Allow user to change settings";
            this.AllowUserSheetRadioButton.UseVisualStyleBackColor = true;
            // 
            // Named_Sheet_text
            // 
            this.Named_Sheet_text.Location = new System.Drawing.Point(160, 46);
            this.Named_Sheet_text.Margin = new Padding(2, 3, 2, 3);
            this.Named_Sheet_text.Name = "Named_Sheet_text";
            this.Named_Sheet_text.Size = new System.Drawing.Size(240, 23);
            this.Named_Sheet_text.TabIndex = 22;
            // 
            // Sheet_groupBox
            // 
            this.Sheet_groupBox.Controls.Add(this.SpecificRadioButton);
            this.Sheet_groupBox.Controls.Add(this.Named_Sheet_text);
            this.Sheet_groupBox.Controls.Add(this.AllowUserSheetRadioButton);
            this.Sheet_groupBox.Controls.Add(this.radioAllPages);
            this.Sheet_groupBox.Enabled = false;
            this.Sheet_groupBox.Location = new System.Drawing.Point(12, 42);
            this.Sheet_groupBox.Margin = new Padding(2, 3, 2, 3);
            this.Sheet_groupBox.Name = "Sheet_groupBox";
            this.Sheet_groupBox.Padding = new Padding(2, 3, 2, 3);
            this.Sheet_groupBox.Size = new System.Drawing.Size(414, 112);
            this.Sheet_groupBox.TabIndex = 23;
            this.Sheet_groupBox.TabStop = false;
            this.Sheet_groupBox.Text = "Sheets";
            // 
            // PaperSize_groupBox
            // 
            this.PaperSize_groupBox.Controls.Add(this.AllowUserPaperRadioButton);
            this.PaperSize_groupBox.Controls.Add(this.Unit_comboBox);
            this.PaperSize_groupBox.Controls.Add(this.unit_label);
            this.PaperSize_groupBox.Controls.Add(this.Height_text);
            this.PaperSize_groupBox.Controls.Add(this.height_label);
            this.PaperSize_groupBox.Controls.Add(this.width_text);
            this.PaperSize_groupBox.Controls.Add(this.width_label);
            this.PaperSize_groupBox.Controls.Add(this.standart_size_comboBox);
            this.PaperSize_groupBox.Controls.Add(this.CustomButton);
            this.PaperSize_groupBox.Controls.Add(this.StandartButton);
            this.PaperSize_groupBox.Enabled = false;
            this.PaperSize_groupBox.Location = new System.Drawing.Point(12, 161);
            this.PaperSize_groupBox.Margin = new Padding(2, 3, 2, 3);
            this.PaperSize_groupBox.Name = "PaperSize_groupBox";
            this.PaperSize_groupBox.Padding = new Padding(2, 3, 2, 3);
            this.PaperSize_groupBox.Size = new System.Drawing.Size(414, 191);
            this.PaperSize_groupBox.TabIndex = 24;
            this.PaperSize_groupBox.TabStop = false;
            this.PaperSize_groupBox.Text = "Paper size";
            // 
            // AllowUserPaperRadioButton
            // 
            this.AllowUserPaperRadioButton.AutoSize = true;
            this.AllowUserPaperRadioButton.Enabled = false;
            this.AllowUserPaperRadioButton.Location = new System.Drawing.Point(6, 164);
            this.AllowUserPaperRadioButton.Margin = new Padding(2, 3, 2, 3);
            this.AllowUserPaperRadioButton.Name = "AllowUserPaperRadioButton";
            this.AllowUserPaperRadioButton.Size = new System.Drawing.Size(181, 19);
            this.AllowUserPaperRadioButton.TabIndex = 20;
            this.AllowUserPaperRadioButton.Text = "Allow user to change settings";
            this.AllowUserPaperRadioButton.UseVisualStyleBackColor = true;
            // 
            // Unit_comboBox
            // 
            this.Unit_comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Unit_comboBox.FormattingEnabled = true;
            this.Unit_comboBox.Location = new System.Drawing.Point(96, 131);
            this.Unit_comboBox.Margin = new Padding(2, 3, 2, 3);
            this.Unit_comboBox.Name = "Unit_comboBox";
            this.Unit_comboBox.Size = new System.Drawing.Size(111, 23);
            this.Unit_comboBox.TabIndex = 8;
            // 
            // unit_label
            // 
            this.unit_label.AutoSize = true;
            this.unit_label.Location = new System.Drawing.Point(25, 137);
            this.unit_label.Margin = new Padding(2, 0, 2, 0);
            this.unit_label.Name = "unit_label";
            this.unit_label.Size = new System.Drawing.Size(37, 15);
            this.unit_label.TabIndex = 7;
            this.unit_label.Text = "Units:";
            // 
            // Height_text
            // 
            this.Height_text.Location = new System.Drawing.Point(276, 95);
            this.Height_text.Margin = new Padding(2, 3, 2, 3);
            this.Height_text.Name = "Height_text";
            this.Height_text.Size = new System.Drawing.Size(86, 23);
            this.Height_text.TabIndex = 6;
            // 
            // height_label
            // 
            this.height_label.AutoSize = true;
            this.height_label.Location = new System.Drawing.Point(203, 103);
            this.height_label.Margin = new Padding(2, 0, 2, 0);
            this.height_label.Name = "height_label";
            this.height_label.Size = new System.Drawing.Size(46, 15);
            this.height_label.TabIndex = 5;
            this.height_label.Text = "Height:";
            // 
            // width_text
            // 
            this.width_text.Location = new System.Drawing.Point(97, 95);
            this.width_text.Margin = new Padding(2, 3, 2, 3);
            this.width_text.Name = "width_text";
            this.width_text.Size = new System.Drawing.Size(86, 23);
            this.width_text.TabIndex = 4;
            // 
            // width_label
            // 
            this.width_label.AutoSize = true;
            this.width_label.Location = new System.Drawing.Point(25, 103);
            this.width_label.Margin = new Padding(2, 0, 2, 0);
            this.width_label.Name = "width_label";
            this.width_label.Size = new System.Drawing.Size(42, 15);
            this.width_label.TabIndex = 3;
            this.width_label.Text = "Width:";
            // 
            // standart_size_comboBox
            // 
            this.standart_size_comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.standart_size_comboBox.FormattingEnabled = true;
            this.standart_size_comboBox.Location = new System.Drawing.Point(26, 47);
            this.standart_size_comboBox.Margin = new Padding(2, 3, 2, 3);
            this.standart_size_comboBox.Name = "standart_size_comboBox";
            this.standart_size_comboBox.Size = new System.Drawing.Size(301, 23);
            this.standart_size_comboBox.TabIndex = 2;
            // 
            // CustomButton
            // 
            this.CustomButton.AutoSize = true;
            this.CustomButton.Location = new System.Drawing.Point(6, 76);
            this.CustomButton.Margin = new Padding(2, 3, 2, 3);
            this.CustomButton.Name = "CustomButton";
            this.CustomButton.Size = new System.Drawing.Size(67, 19);
            this.CustomButton.TabIndex = 1;
            this.CustomButton.TabStop = true;
            this.CustomButton.Text = "Custom";
            this.CustomButton.UseVisualStyleBackColor = true;
            this.CustomButton.CheckedChanged += new EventHandler(this.CustomButton_CheckedChanged);
            // 
            // StandartButton
            // 
            this.StandartButton.AutoSize = true;
            this.StandartButton.Location = new System.Drawing.Point(6, 23);
            this.StandartButton.Margin = new Padding(2, 3, 2, 3);
            this.StandartButton.Name = "StandartButton";
            this.StandartButton.Size = new System.Drawing.Size(72, 19);
            this.StandartButton.TabIndex = 0;
            this.StandartButton.TabStop = true;
            this.StandartButton.Text = "Standard";
            this.StandartButton.UseVisualStyleBackColor = true;
            this.StandartButton.CheckedChanged += new EventHandler(this.StandartButton_CheckedChanged);
            // 
            // SrcFileRef_groupBox
            // 
            this.SrcFileRef_groupBox.Controls.Add(this.AllowUserRefRadioButton);
            this.SrcFileRef_groupBox.Controls.Add(this.radioButton_Lat_Ver);
            this.SrcFileRef_groupBox.Controls.Add(this.radioButton_Ref_Version);
            this.SrcFileRef_groupBox.Location = new System.Drawing.Point(12, 358);
            this.SrcFileRef_groupBox.Margin = new Padding(2, 3, 2, 3);
            this.SrcFileRef_groupBox.Name = "SrcFileRef_groupBox";
            this.SrcFileRef_groupBox.Padding = new Padding(2, 3, 2, 3);
            this.SrcFileRef_groupBox.Size = new System.Drawing.Size(414, 102);
            this.SrcFileRef_groupBox.TabIndex = 25;
            this.SrcFileRef_groupBox.TabStop = false;
            this.SrcFileRef_groupBox.Text = "Source File references";
            // 
            // AllowUserRefRadioButton
            // 
            this.AllowUserRefRadioButton.AutoSize = true;
            this.AllowUserRefRadioButton.Location = new System.Drawing.Point(6, 68);
            this.AllowUserRefRadioButton.Margin = new Padding(2, 3, 2, 3);
            this.AllowUserRefRadioButton.Name = "AllowUserRefRadioButton";
            this.AllowUserRefRadioButton.Size = new System.Drawing.Size(181, 19);
            this.AllowUserRefRadioButton.TabIndex = 20;
            this.AllowUserRefRadioButton.Text = "Allow user to change settings";
            this.AllowUserRefRadioButton.UseVisualStyleBackColor = true;
            // 
            // radioButton_Lat_Ver
            // 
            this.radioButton_Lat_Ver.AutoSize = true;
            this.radioButton_Lat_Ver.Location = new System.Drawing.Point(6, 44);
            this.radioButton_Lat_Ver.Margin = new Padding(2, 3, 2, 3);
            this.radioButton_Lat_Ver.Name = "radioButton_Lat_Ver";
            this.radioButton_Lat_Ver.Size = new System.Drawing.Size(253, 19);
            this.radioButton_Lat_Ver.TabIndex = 1;
            this.radioButton_Lat_Ver.TabStop = true;
            this.radioButton_Lat_Ver.Text = "Use the latest version of the referenced files";
            this.radioButton_Lat_Ver.UseVisualStyleBackColor = true;
            // 
            // radioButton_Ref_Version
            // 
            this.radioButton_Ref_Version.AutoSize = true;
            this.radioButton_Ref_Version.Location = new System.Drawing.Point(6, 20);
            this.radioButton_Ref_Version.Margin = new Padding(2, 3, 2, 3);
            this.radioButton_Ref_Version.Name = "radioButton_Ref_Version";
            this.radioButton_Ref_Version.Size = new System.Drawing.Size(340, 19);
            this.radioButton_Ref_Version.TabIndex = 0;
            this.radioButton_Ref_Version.TabStop = true;
            this.radioButton_Ref_Version.Text = "Use the referenced version of the referenced files (\"as built\")";
            this.radioButton_Ref_Version.UseVisualStyleBackColor = true;
            // 
            // DWGDXFOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(this.SrcFileRef_groupBox);
            this.Controls.Add(this.PaperSize_groupBox);
            this.Controls.Add(this.Sheet_groupBox);
            this.Controls.Add(this.override_checkBox);
            this.Controls.Add(this.Doc_checkBox);
            this.Margin = new Padding(2, 4, 2, 4);
            this.Name = "DWGDXFOptions";
            this.Size = new System.Drawing.Size(434, 494);
            this.Load += new EventHandler(this.DWGDXFOptions_Load);
            this.Sheet_groupBox.ResumeLayout(false);
            this.Sheet_groupBox.PerformLayout();
            this.PaperSize_groupBox.ResumeLayout(false);
            this.PaperSize_groupBox.PerformLayout();
            this.SrcFileRef_groupBox.ResumeLayout(false);
            this.SrcFileRef_groupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
