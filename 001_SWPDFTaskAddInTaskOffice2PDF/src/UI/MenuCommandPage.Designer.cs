namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    partial class MenuCommandPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.chBox_displayMenuCmd = new System.Windows.Forms.CheckBox();
            this.txt_MenuCmd = new System.Windows.Forms.TextBox();
            this.menuCmd = new System.Windows.Forms.Label();
            this.txt_MenuCmdHelp = new System.Windows.Forms.TextBox();
            this.helpText = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // chBox_displayMenuCmd
            // 
            this.chBox_displayMenuCmd.AutoSize = true;
            this.chBox_displayMenuCmd.Location = new System.Drawing.Point(18, 14);
            this.chBox_displayMenuCmd.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.chBox_displayMenuCmd.Name = "chBox_displayMenuCmd";
            this.chBox_displayMenuCmd.Size = new System.Drawing.Size(328, 19);
            this.chBox_displayMenuCmd.TabIndex = 0;
            this.chBox_displayMenuCmd.Text = "Display a menu command in the SOLIDWORKS PDM File Explorer for this task";
            this.chBox_displayMenuCmd.UseVisualStyleBackColor = true;
            // 
            // txt_MenuCmd
            // 
            this.txt_MenuCmd.Location = new System.Drawing.Point(15, 90);
            this.txt_MenuCmd.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.txt_MenuCmd.Name = "txt_MenuCmd";
            this.txt_MenuCmd.Size = new System.Drawing.Size(412, 23);
            this.txt_MenuCmd.TabIndex = 1;
            // 
            // menuCmd
            // 
            this.menuCmd.AutoSize = true;
            this.menuCmd.Location = new System.Drawing.Point(15, 65);
            this.menuCmd.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.menuCmd.Name = "menuCmd";
            this.menuCmd.Size = new System.Drawing.Size(99, 15);
            this.menuCmd.TabIndex = 2;
            this.menuCmd.Text = "Menu command:";
            // 
            // txt_MenuCmdHelp
            // 
            this.txt_MenuCmdHelp.Location = new System.Drawing.Point(15, 145);
            this.txt_MenuCmdHelp.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.txt_MenuCmdHelp.Name = "txt_MenuCmdHelp";
            this.txt_MenuCmdHelp.Size = new System.Drawing.Size(412, 23);
            this.txt_MenuCmdHelp.TabIndex = 3;
            // 
            // helpText
            // 
            this.helpText.AutoSize = true;
            this.helpText.Location = new System.Drawing.Point(15, 122);
            this.helpText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.helpText.Name = "helpText";
            this.helpText.Size = new System.Drawing.Size(110, 15);
            this.helpText.TabIndex = 4;
            this.helpText.Text = "Status bar help text:";
            // 
            // MenuCommandPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.helpText);
            this.Controls.Add(this.txt_MenuCmdHelp);
            this.Controls.Add(this.menuCmd);
            this.Controls.Add(this.txt_MenuCmd);
            this.Controls.Add(this.chBox_displayMenuCmd);
            this.Margin = new System.Windows.Forms.Padding(2, 4, 2, 4);
            this.Name = "MenuCommandPage";
            this.Size = new System.Drawing.Size(446, 383);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox chBox_displayMenuCmd;
        private System.Windows.Forms.TextBox txt_MenuCmd;
        private System.Windows.Forms.Label menuCmd;
        private System.Windows.Forms.TextBox txt_MenuCmdHelp;
        private System.Windows.Forms.Label helpText;
    }
}
