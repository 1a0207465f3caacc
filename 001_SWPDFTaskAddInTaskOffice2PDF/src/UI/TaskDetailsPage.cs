/*
 * A read-only grid showing the files a task instance processed. LoadData reads the task variable
 * "Office2PDF_Outputlist", deserializes its XML into EdmTaskFileInfo objects, and adds one row per
 * file: source name, version, source folder, and output file name. The row height is rescaled
 * after designer initialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using EPDM.Interop.epdm;
using SWPDFTaskAddIn.Task.Office2PDF.Model;
using SWPDFTaskAddIn.Task.Office2PDF.Util;

namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    public class TaskDetailsPage : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.DataGridViewTextBoxColumn SourceFile;
        private System.Windows.Forms.DataGridViewTextBoxColumn VersionCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn FoundIn;
        private System.Windows.Forms.DataGridViewTextBoxColumn OuputFile;

        public TaskDetailsPage()
        {
            InitializeComponent();
            // This runs after InitializeComponent sets the row height to 24, so the scaled value
            // replaces it.
            dataGridView1.RowTemplate.Height = CDPIHelper.scaleY(dataGridView1.RowTemplate.Height);
            this.Font = System.Drawing.SystemFonts.MessageBoxFont;
        }

        public void LoadData(ref IEdmTaskInstance instance, IEdmVault11 vault)
        {
            try
            {
                // If the variable is null or an empty string, no rows are added.
                if (instance.GetValEx("Office2PDF_Outputlist") != null)
                {
                    if (!string.IsNullOrEmpty((instance.GetValEx("Office2PDF_Outputlist")).ToString()))
                    {
                        List<EdmTaskFileInfo> lstOutputFiles = XML.DeserializeObject<List<EdmTaskFileInfo>>((string)instance.GetValEx("Office2PDF_Outputlist"));
                        if (lstOutputFiles != null)
                        {
                            foreach (EdmTaskFileInfo file in lstOutputFiles)
                            {
                                // The array order must match the column order: SourceFile,
                                // VersionCol, FoundIn, OuputFile.
                                string[] datarows = { file.SourceFileName, file.FileVersion, file.SourceFolderPath, Path.GetFileName(file.OutputFilePath) };
                                dataGridView1.Rows.Add(datarows);
                            }
                        }
                    }
                }
            }
            catch (ArgumentException)
            { }
            catch (Exception ex)
            {
                vault.MsgBox(0, ex.Message, EdmMBoxType.EdmMbt_Icon_Warning, "Error");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.SourceFile = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.VersionCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FoundIn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.OuputFile = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.ButtonHighlight;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SourceFile,
            this.VersionCol,
            this.FoundIn,
            this.OuputFile});
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowTemplate.Height = 24;
            this.dataGridView1.Size = new System.Drawing.Size(689, 397);
            this.dataGridView1.TabIndex = 1;
            // 
            // SourceFile
            // 
            this.SourceFile.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.SourceFile.HeaderText = "Source file";
            this.SourceFile.Name = "SourceFile";
            this.SourceFile.ReadOnly = true;
            // 
            // VersionCol
            // 
            this.VersionCol.HeaderText = "Version";
            this.VersionCol.Name = "VersionCol";
            this.VersionCol.ReadOnly = true;
            // 
            // FoundIn
            // 
            this.FoundIn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.FoundIn.HeaderText = "Found in";
            this.FoundIn.Name = "FoundIn";
            this.FoundIn.ReadOnly = true;
            // 
            // OuputFile
            // 
            this.OuputFile.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.OuputFile.HeaderText = "Output file";
            this.OuputFile.Name = "OuputFile";
            this.OuputFile.ReadOnly = true;
            // 
            // TaskDetailsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.dataGridView1);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "TaskDetailsPage";
            this.Size = new System.Drawing.Size(689, 401);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
