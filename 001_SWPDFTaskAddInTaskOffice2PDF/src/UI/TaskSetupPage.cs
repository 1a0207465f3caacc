/*
 * A DPI-scaled setup page that derives from TranslationForm and provides a protected vault field
 * for derived pages. After designer initialization it switches to the system message-box font.
 */
using UserControl = System.Windows.Forms.UserControl;
using EPDM.Interop.epdm;

namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    public class TaskSetupPage : TranslationForm
    {
        protected IEdmVault11 m_vault;
        private System.ComponentModel.IContainer components = null;

        public TaskSetupPage()
        {
            InitializeComponent();
            this.Font = System.Drawing.SystemFonts.MessageBoxFont;
                       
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
            this.SuspendLayout();
            // 
            // TaskSetupPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Name = "TaskSetupPage";
            this.Size = new System.Drawing.Size(475, 383);
            this.ResumeLayout(false);
        }
    }
}
