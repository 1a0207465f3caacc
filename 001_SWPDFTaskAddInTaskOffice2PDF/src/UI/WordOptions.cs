/*
 * Shows and keeps the Word export settings of the task. LoadData fills the controls from the task
 * properties during setup, or from fixed defaults at launch, where there are no properties. The
 * StoreData overloads write the same six keys into either the properties or a task instance
 * through one shared method. The page numbers travel as strings and are read back with
 * Convert.ToInt32; the key filter and the 1 to 1000 range of the two number fields keep them whole
 * and positive.
 */
using System;
using System.Windows.Forms;
using EPDM.Interop.epdm;
using SWPDFTaskAddIn.Task.Office2PDF.Util;

namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    /// <summary>
    /// The Word tab of MSOfficeOptions: which pages to export and whether the document properties
    /// go into the PDF. Stored under the "Office2PDF_MSWord*" keys that the run's ParseWord reads.
    /// </summary>
    public class WordOptions : TaskSetupPage
    {
        private System.ComponentModel.IContainer components = null;
        private Label PageSelection_text;
        private RadioButton WordAllPagesradioButton;
        private RadioButton WordPageRangeradioButton;
        private NumericUpDown WordSpecPageStartUPDown;
        private Label To_text;
        private NumericUpDown WordSpecPageEndUPDown;
        private CheckBox WordDocPropCheckBox;
        private CheckBox AllowUserChangescheckBox;

        public WordOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the stored settings into the controls; a missing or empty value keeps its default:
        /// all pages, a range of 1 to 1, the other options off. Without task properties (at launch)
        /// the allow-user option is hidden.
        /// </summary>
        internal void LoadData(ref IEdmTaskProperties mpoExtra)
        {
            try
            {
                // Defaults for keys that are missing or empty; with null properties all of them
                // are used.
                bool bAllPages = true;
                bool bSpecPage = false;
                bool bAllowUser = false;
                bool bDocProp = false;
                int SpecPageStart = 1;
                int SpecPageEnd = 1;

                if (mpoExtra != null)
                {
                    // Each value counts only when present and non-empty; the flags must come back
                    // as bools for the cast, and a page number is converted, e.g. the stored "3"
                    // becomes 3.
                    dynamic oAllPage = mpoExtra.GetValEx("Office2PDF_MSWordAllPage");
                    if (oAllPage != null && !string.IsNullOrEmpty(oAllPage.ToString()))
                        bAllPages = (bool)oAllPage;
                    dynamic oSpecPage = mpoExtra.GetValEx("Office2PDF_MSWordSpecPage");
                    if (oSpecPage != null && !string.IsNullOrEmpty(oSpecPage.ToString()))
                        bSpecPage = (bool)oSpecPage;
                    dynamic oAllowUser = mpoExtra.GetValEx("Office2PDF_MSWordAllowUSer");
                    if (oAllowUser != null && !string.IsNullOrEmpty(oAllowUser.ToString()))
                        bAllowUser = (bool)oAllowUser;
                    dynamic oDocProp = mpoExtra.GetValEx("Office2PDF_MSWordDocProp");
                    if (oDocProp != null && !string.IsNullOrEmpty(oDocProp.ToString()))
                        bDocProp = (bool)oDocProp;
                    dynamic oSpecPageStart = mpoExtra.GetValEx("Office2PDF_MSWordSpecPageStart");
                    if (oSpecPageStart != null && !string.IsNullOrEmpty(oSpecPageStart.ToString()))
                        SpecPageStart = Convert.ToInt32(oSpecPageStart);
                    dynamic oSpecPageEnd = mpoExtra.GetValEx("Office2PDF_MSWordSpecPageEnd");
                    if (oSpecPageEnd != null && !string.IsNullOrEmpty(oSpecPageEnd.ToString()))
                        SpecPageEnd = Convert.ToInt32(oSpecPageEnd);
                }
                else
                {
                    // At launch the allow-user box is hidden and keeps its default of unchecked.
                    AllowUserChangescheckBox.Visible = false;
                }

                // The two radio buttons share a parent, so checking one unchecks the other: when
                // both stored flags are true the range wins, being set second, and when both are
                // false neither is checked.
                WordAllPagesradioButton.Checked = bAllPages;
                WordPageRangeradioButton.Checked = bSpecPage;
                // A stored number outside 1 to 1000 makes the Value setter throw; the catch logs
                // it, and the controls after it keep their designer values, texts included.
                WordSpecPageEndUPDown.Value = SpecPageEnd;
                WordSpecPageStartUPDown.Value = SpecPageStart;
                AllowUserChangescheckBox.Checked = bAllowUser;
                WordDocPropCheckBox.Checked = bDocProp;

                PageSelection_text.Text = TranslationForm.GetString(12, "Page Selection");
                WordAllPagesradioButton.Text = TranslationForm.GetString(13, "&All Pages");
                WordPageRangeradioButton.Text = TranslationForm.GetString(14, "&Page(s) From:");
                To_text.Text = TranslationForm.GetString(15, "To:");
                AllowUserChangescheckBox.Text = TranslationForm.GetString(16, "A&llow user to change export settings");
                WordDocPropCheckBox.Text = TranslationForm.GetString(17, "&Document Properties");
            }
            catch (Exception ex)
            {
                Logger.LogMsg(ex.ToString(), Logger.LogLevel.Error);
            }
        }

        internal void StoreData(IEdmTaskProperties mpoExtra)
        {
            if (mpoExtra != null)
                StoreData(mpoExtra.SetValEx);
        }

        /// <summary>
        /// Launch path: the same keys go into the instance, so the run reads the user's launch
        /// choices under the names the setup uses.
        /// </summary>
        internal void StoreData(IEdmTaskInstance mpoExtra)
        {
            if (mpoExtra != null)
                StoreData(mpoExtra.SetValEx);
        }

        /// <summary>The same keys into the task's properties (setup) or into a task instance (launch).</summary>
        private void StoreData(Action<string, object> setValEx)
        {
            setValEx("Office2PDF_MSWordAllPage", WordAllPagesradioButton.Checked);
            setValEx("Office2PDF_MSWordSpecPage", WordPageRangeradioButton.Checked);
            setValEx("Office2PDF_MSWordAllowUSer", AllowUserChangescheckBox.Checked);
            setValEx("Office2PDF_MSWordDocProp", WordDocPropCheckBox.Checked);
            // Decimal values are stored as text, e.g. 3 becomes "3"; LoadData turns them back with
            // Convert.ToInt32.
            setValEx("Office2PDF_MSWordSpecPageStart", Convert.ToString(WordSpecPageStartUPDown.Value));
            setValEx("Office2PDF_MSWordSpecPageEnd", Convert.ToString(WordSpecPageEndUPDown.Value));
        }

        /// <summary>Only whole positive page numbers can be typed.</summary>
        private void WordSpecPage_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Blocks the decimal separators and the minus sign; digits pass, and the 1 to 1000
            // range limits the rest.
            if (e.KeyChar.Equals('.') || e.KeyChar.Equals(',') || e.KeyChar.Equals('-'))
                e.Handled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both page fields take 1 to 1000 and share the key filter; LoadData later replaces the
        /// designer texts with translated ones.
        /// </summary>
        private void InitializeComponent()
        {
            this.PageSelection_text = new Label();
            this.WordAllPagesradioButton = new RadioButton();
            this.WordPageRangeradioButton = new RadioButton();
            this.WordSpecPageStartUPDown = new NumericUpDown();
            this.To_text = new Label();
            this.WordSpecPageEndUPDown = new NumericUpDown();
            this.WordDocPropCheckBox = new CheckBox();
            this.AllowUserChangescheckBox = new CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.WordSpecPageStartUPDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.WordSpecPageEndUPDown)).BeginInit();
            this.SuspendLayout();
            this.PageSelection_text.AutoSize = true;
            this.PageSelection_text.Location = new System.Drawing.Point(10, 15);
            this.PageSelection_text.Text = "Page Selection";
            this.WordAllPagesradioButton.AutoSize = true;
            this.WordAllPagesradioButton.Location = new System.Drawing.Point(24, 40);
            this.WordAllPagesradioButton.Text = "&All Pages";
            this.WordPageRangeradioButton.AutoSize = true;
            this.WordPageRangeradioButton.Location = new System.Drawing.Point(24, 65);
            this.WordPageRangeradioButton.Text = "&Page(s) From:";
            this.WordSpecPageStartUPDown.Location = new System.Drawing.Point(147, 62);
            this.WordSpecPageStartUPDown.Minimum = 1;
            this.WordSpecPageStartUPDown.Maximum = 1000;
            this.WordSpecPageStartUPDown.Size = new System.Drawing.Size(60, 23);
            this.WordSpecPageStartUPDown.KeyPress += new KeyPressEventHandler(this.WordSpecPage_KeyPress);
            this.To_text.AutoSize = true;
            this.To_text.Location = new System.Drawing.Point(216, 68);
            this.To_text.Text = "To:";
            this.WordSpecPageEndUPDown.Location = new System.Drawing.Point(252, 62);
            this.WordSpecPageEndUPDown.Minimum = 1;
            this.WordSpecPageEndUPDown.Maximum = 1000;
            this.WordSpecPageEndUPDown.Size = new System.Drawing.Size(60, 23);
            this.WordSpecPageEndUPDown.KeyPress += new KeyPressEventHandler(this.WordSpecPage_KeyPress);
            this.WordDocPropCheckBox.AutoSize = true;
            this.WordDocPropCheckBox.Location = new System.Drawing.Point(13, 95);
            this.WordDocPropCheckBox.Text = "&Document Properties";
            this.AllowUserChangescheckBox.AutoSize = true;
            this.AllowUserChangescheckBox.Location = new System.Drawing.Point(13, 119);
            this.AllowUserChangescheckBox.Text = "A&llow user to change export settings";
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.AddRange(new Control[] { this.PageSelection_text, this.WordAllPagesradioButton, this.WordPageRangeradioButton,
                this.WordSpecPageStartUPDown, this.To_text, this.WordSpecPageEndUPDown, this.WordDocPropCheckBox, this.AllowUserChangescheckBox });
            this.Name = "WordOptions";
            this.Size = new System.Drawing.Size(354, 182);
            ((System.ComponentModel.ISupportInitialize)(this.WordSpecPageStartUPDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.WordSpecPageEndUPDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
