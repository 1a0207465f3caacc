namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    partial class PPTOptions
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
            this.AllowUserChangescheckBox = new System.Windows.Forms.CheckBox();
            this.FrameSlides_checkBox = new System.Windows.Forms.CheckBox();
            this.IncludeHiddenSlidecheckBox = new System.Windows.Forms.CheckBox();
            this.Tolabel = new System.Windows.Forms.Label();
            this.PPTSpecPageEndUPDown = new System.Windows.Forms.NumericUpDown();
            this.PPTSpecPageStartUPDown = new System.Windows.Forms.NumericUpDown();
            this.PPTDocPropCheckBox = new System.Windows.Forms.CheckBox();
            this.SlideSelection_text = new System.Windows.Forms.Label();
            this.PPTAllSlidesradioButton = new System.Windows.Forms.RadioButton();
            this.PPTSlideRangeRadioButton = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.PPTSpecPageEndUPDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PPTSpecPageStartUPDown)).BeginInit();
            this.SuspendLayout();
            // 
            // AllowUserChangescheckBox
            // 
            this.AllowUserChangescheckBox.AutoSize = true;
            this.AllowUserChangescheckBox.Location = new System.Drawing.Point(14, 168);
            this.AllowUserChangescheckBox.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.AllowUserChangescheckBox.Name = "AllowUserChangescheckBox";
            this.AllowUserChangescheckBox.Size = new System.Drawing.Size(217, 19);
            this.AllowUserChangescheckBox.TabIndex = 24;
            this.AllowUserChangescheckBox.Text = "A&llow user to change export settings";
            this.AllowUserChangescheckBox.UseVisualStyleBackColor = true;
            // 
            // FrameSlides_checkBox
            // 
            this.FrameSlides_checkBox.AutoSize = true;
            this.FrameSlides_checkBox.Location = new System.Drawing.Point(14, 120);
            this.FrameSlides_checkBox.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.FrameSlides_checkBox.Name = "FrameSlides_checkBox";
            this.FrameSlides_checkBox.Size = new System.Drawing.Size(92, 19);
            this.FrameSlides_checkBox.TabIndex = 23;
            this.FrameSlides_checkBox.Text = "&Frame Slides";
            this.FrameSlides_checkBox.UseVisualStyleBackColor = true;
            // 
            // IncludeHiddenSlidecheckBox
            // 
            this.IncludeHiddenSlidecheckBox.AutoSize = true;
            this.IncludeHiddenSlidecheckBox.Location = new System.Drawing.Point(14, 144);
            this.IncludeHiddenSlidecheckBox.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.IncludeHiddenSlidecheckBox.Name = "IncludeHiddenSlidecheckBox";
            this.IncludeHiddenSlidecheckBox.Size = new System.Drawing.Size(137, 19);
            this.IncludeHiddenSlidecheckBox.TabIndex = 22;
            this.IncludeHiddenSlidecheckBox.Text = "&Include hidden slides";
            this.IncludeHiddenSlidecheckBox.UseVisualStyleBackColor = true;
            // 
            // Tolabel
            // 
            this.Tolabel.AutoSize = true;
            this.Tolabel.Location = new System.Drawing.Point(229, 67);
            this.Tolabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.Tolabel.Name = "Tolabel";
            this.Tolabel.Size = new System.Drawing.Size(24, 15);
            this.Tolabel.TabIndex = 21;
            this.Tolabel.Text = "To:";
            // 
            // PPTSpecPageEndUPDown
            // 
            this.PPTSpecPageEndUPDown.Location = new System.Drawing.Point(278, 63);
            this.PPTSpecPageEndUPDown.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.PPTSpecPageEndUPDown.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.PPTSpecPageEndUPDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.PPTSpecPageEndUPDown.Name = "PPTSpecPageEndUPDown";
            this.PPTSpecPageEndUPDown.Size = new System.Drawing.Size(60, 23);
            this.PPTSpecPageEndUPDown.TabIndex = 20;
            this.PPTSpecPageEndUPDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.PPTSpecPageEndUPDown.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PPTSpecPageStartUPDown_KeyPress);
            // 
            // PPTSpecPageStartUPDown
            // 
            this.PPTSpecPageStartUPDown.Location = new System.Drawing.Point(164, 63);
            this.PPTSpecPageStartUPDown.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.PPTSpecPageStartUPDown.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.PPTSpecPageStartUPDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.PPTSpecPageStartUPDown.Name = "PPTSpecPageStartUPDown";
            this.PPTSpecPageStartUPDown.Size = new System.Drawing.Size(60, 23);
            this.PPTSpecPageStartUPDown.TabIndex = 19;
            this.PPTSpecPageStartUPDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.PPTSpecPageStartUPDown.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PPTSpecPageStartUPDown_KeyPress);
            // 
            // PPTDocPropCheckBox
            // 
            this.PPTDocPropCheckBox.AutoSize = true;
            this.PPTDocPropCheckBox.Location = new System.Drawing.Point(14, 96);
            this.PPTDocPropCheckBox.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.PPTDocPropCheckBox.Name = "PPTDocPropCheckBox";
            this.PPTDocPropCheckBox.Size = new System.Drawing.Size(138, 19);
            this.PPTDocPropCheckBox.TabIndex = 14;
            this.PPTDocPropCheckBox.Text = "&Document Properties";
            this.PPTDocPropCheckBox.UseVisualStyleBackColor = true;
            // 
            // SlideSelection_text
            // 
            this.SlideSelection_text.AutoSize = true;
            this.SlideSelection_text.Location = new System.Drawing.Point(9, 15);
            this.SlideSelection_text.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.SlideSelection_text.Name = "SlideSelection_text";
            this.SlideSelection_text.Size = new System.Drawing.Size(83, 15);
            this.SlideSelection_text.TabIndex = 18;
            this.SlideSelection_text.Text = "Slide Selection";
            // 
            // PPTAllSlidesradioButton
            // 
            this.PPTAllSlidesradioButton.AutoSize = true;
            this.PPTAllSlidesradioButton.Location = new System.Drawing.Point(25, 40);
            this.PPTAllSlidesradioButton.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.PPTAllSlidesradioButton.Name = "PPTAllSlidesradioButton";
            this.PPTAllSlidesradioButton.Size = new System.Drawing.Size(72, 19);
            this.PPTAllSlidesradioButton.TabIndex = 15;
            this.PPTAllSlidesradioButton.TabStop = true;
            this.PPTAllSlidesradioButton.Text = "&All Slides";
            this.PPTAllSlidesradioButton.UseVisualStyleBackColor = true;
            // 
            // PPTSlideRangeRadioButton
            // 
            this.PPTSlideRangeRadioButton.AutoSize = true;
            this.PPTSlideRangeRadioButton.Location = new System.Drawing.Point(25, 65);
            this.PPTSlideRangeRadioButton.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.PPTSlideRangeRadioButton.Name = "PPTSlideRangeRadioButton";
            this.PPTSlideRangeRadioButton.Size = new System.Drawing.Size(97, 19);
            this.PPTSlideRangeRadioButton.TabIndex = 17;
            this.PPTSlideRangeRadioButton.TabStop = true;
            this.PPTSlideRangeRadioButton.Text = "&Slide(s) From:";
            this.PPTSlideRangeRadioButton.UseVisualStyleBackColor = true;
            // 
            // PPTOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.AllowUserChangescheckBox);
            this.Controls.Add(this.FrameSlides_checkBox);
            this.Controls.Add(this.IncludeHiddenSlidecheckBox);
            this.Controls.Add(this.Tolabel);
            this.Controls.Add(this.PPTSpecPageEndUPDown);
            this.Controls.Add(this.PPTSpecPageStartUPDown);
            this.Controls.Add(this.PPTDocPropCheckBox);
            this.Controls.Add(this.SlideSelection_text);
            this.Controls.Add(this.PPTAllSlidesradioButton);
            this.Controls.Add(this.PPTSlideRangeRadioButton);
            this.Margin = new System.Windows.Forms.Padding(2, 4, 2, 4);
            this.Name = "PPTOptions";
            this.Size = new System.Drawing.Size(354, 197);
            ((System.ComponentModel.ISupportInitialize)(this.PPTSpecPageEndUPDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PPTSpecPageStartUPDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox PPTDocPropCheckBox;
        private System.Windows.Forms.RadioButton PPTAllSlidesradioButton;
        private System.Windows.Forms.RadioButton PPTSlideRangeRadioButton;
        private System.Windows.Forms.Label SlideSelection_text;
        private System.Windows.Forms.NumericUpDown PPTSpecPageStartUPDown;
        private System.Windows.Forms.NumericUpDown PPTSpecPageEndUPDown;
        private System.Windows.Forms.Label Tolabel;
        private System.Windows.Forms.CheckBox IncludeHiddenSlidecheckBox;
        private System.Windows.Forms.CheckBox FrameSlides_checkBox;
        private System.Windows.Forms.CheckBox AllowUserChangescheckBox;
    }
}
