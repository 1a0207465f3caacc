using System;
using System.Windows.Forms;

using SWPDFTaskAddIn.Task.Office2PDF.Util;
using EPDM.Interop.epdm;


namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
	/// <summary>
	/// Options UI to convert Office documents to PDF files
	/// </summary>
	public class MSOfficeOptions : TaskSetupPage
	{
        private WordOptions wordOptionPage;
        private ExcelOptions excelOptionPage;
        private PPTOptions PPTOptionPage;
        private System.ComponentModel.IContainer components;
        private TabControlEx tabControl;
        private System.Windows.Forms.TabPage Word;
        private System.Windows.Forms.TabPage Excel;
        private System.Windows.Forms.TabPage PowerPoint;

		/// <summary>
		/// Constructor
		/// </summary>
		public MSOfficeOptions()
		{
			InitializeComponent();

            // These pages stay out of the tabs until LoadData runs, so every tab is empty before
            // that.
            wordOptionPage = new WordOptions();
            excelOptionPage = new ExcelOptions();
            PPTOptionPage = new PPTOptions();

            //Setup the display text of the Page.
            this.Name = TranslationForm.GetString(304, "Office Options");
		}

        /// <summary>
        /// Load all the required settings into Setup UI.
        /// </summary>
		internal void LoadData(ref EdmCmd poCmd)
		{
            // A failure in any tab stops the remaining tabs from loading. The error is only
            // logged, so the page still opens with those tabs empty.
            try
            {
                //In case the vault was not set yet. Initialize once.
				if (m_vault == null) m_vault = (IEdmVault11)poCmd.mpoVault;

                //Get the IEdmTaskProperties from command data parameter.
                IEdmTaskProperties props = poCmd.mpoExtra as IEdmTaskProperties;

                // Load Word options
                wordOptionPage.LoadData(ref props);
                // The option page goes into its tab only after its settings have loaded, so a tab
                // whose load threw stays blank.
                this.Word.Controls.Add(wordOptionPage);


                // Load Excel options
                excelOptionPage.LoadData(ref props);
                this.Excel.Controls.Add(excelOptionPage);

                // Load PPT options
                PPTOptionPage.LoadData(ref props);
                this.PowerPoint.Controls.Add(PPTOptionPage);

            }
            catch (Exception exp)
            {
                // ToString keeps the exception type and stack trace in the log.
                Logger.LogMsg(exp.ToString(), Logger.LogLevel.Error);
            }
		}

        /// <summary>
        /// Save all the settings set in Setup UI.
        /// </summary>
		internal void StoreData(ref EdmCmd poCmd)
		{
			//In case the vault was not set yet. Initialize once.
			if (m_vault == null) m_vault = (IEdmVault11)poCmd.mpoVault;

			//Get the IEdmTaskProperties from command data parameter.
			IEdmTaskProperties props = poCmd.mpoExtra as IEdmTaskProperties;

            // Store Word options
            wordOptionPage.StoreData(props);

            // Store Excel options
            excelOptionPage.StoreData(props);
            
            // Store PPT options
            PPTOptionPage.StoreData(props);
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			// Base cleanup must run on both the disposing and the finalizer path.
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.tabControl = new TabControlEx();
            this.Word = new System.Windows.Forms.TabPage();
            this.Excel = new System.Windows.Forms.TabPage();
            this.PowerPoint = new System.Windows.Forms.TabPage();
            this.tabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.Word);
            this.tabControl.Controls.Add(this.Excel);
            this.tabControl.Controls.Add(this.PowerPoint);
            this.tabControl.Location = new System.Drawing.Point(3, 4);
            this.tabControl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(551, 603);
            this.tabControl.TabIndex = 0;
            // 
            // Word
            // 
            this.Word.Location = new System.Drawing.Point(4, 29);
            this.Word.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Word.Name = "Word";
            this.Word.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Word.Size = new System.Drawing.Size(543, 570);
            this.Word.TabIndex = 0;
            this.Word.Text = "Word";
            this.Word.UseVisualStyleBackColor = true;
            // 
            // Excel
            // 
            this.Excel.Location = new System.Drawing.Point(4, 29);
            this.Excel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Excel.Name = "Excel";
            this.Excel.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Excel.Size = new System.Drawing.Size(543, 570);
            this.Excel.TabIndex = 1;
            this.Excel.Text = "Excel";
            this.Excel.UseVisualStyleBackColor = true;
            // 
            // PowerPoint
            // 
            this.PowerPoint.Location = new System.Drawing.Point(4, 29);
            this.PowerPoint.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.PowerPoint.Name = "PowerPoint";
            this.PowerPoint.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.PowerPoint.Size = new System.Drawing.Size(543, 570);
            this.PowerPoint.TabIndex = 2;
            this.PowerPoint.Text = "PowerPoint";
            this.PowerPoint.UseVisualStyleBackColor = true;
            // 
            // MSOfficeOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tabControl);
            this.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.Name = "MSOfficeOptions";
            this.Size = new System.Drawing.Size(558, 611);
            this.tabControl.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
    
    }
}
