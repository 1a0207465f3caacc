/*
 * Loads the task's output settings into four controls, offers a list of path tokens that the
 * Insert button places at the caret, and writes the values back on the setup's OK. LoadData and
 * StoreData read and write the same four keys of the task properties, and both take the vault from
 * the command when the page has none yet; the vault's variable names then become tokens too.
 * gbFormatDateString turns a date into text by one of the date formats that the token list offers.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using EPDM.Interop.epdm;
using SWPDFTaskAddIn.Task.Office2PDF.ComponentExtension;
using SWPDFTaskAddIn.Task.Office2PDF.Util;

namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    /// <summary>
    /// Setup page of the output files: the PDF's path (with the tokens that the run expands, ".pdf"
    /// is appended), an optional second path the PDF is also written to, the vault folder the run
    /// files its log in, and whether a PDF that is in the vault already is replaced.
    /// </summary>
    public class OutputFileDetailsPage : TaskSetupPage
    {
        private System.ComponentModel.IContainer components = null;
        private Label outputPath_label;
        private TextBox txt_OutputPath;
        private FileCardComboBox token_comboBox;
        private Button btn_InsertToken;
        private Label secOutputPath_label;
        private TextBox txt_SecOutputPath;
        private Label errorLogPath_label;
        private TextBox txt_ErrorLogPath;
        private CheckBox chBox_ReplaceDupe;

        public OutputFileDetailsPage()
        {
            InitializeComponent();
            Name = TranslationForm.GetString(306, "Output Files");
        }

        /// <summary>The date in the format of that key of Constants.dateFormatMap (key 0 for an unknown key).</summary>
        public static string gbFormatDateString(int key, DateTime date)
        {
            string format;
            // Key 0 must exist in the map, as it is the fallback for any other key; the invariant
            // culture keeps the text the same on every machine.
            if (!Constants.dateFormatMap.TryGetValue(key, out format))
                format = Constants.dateFormatMap[0];
            return date.ToString(format, CultureInfo.InvariantCulture);
        }

        public void LoadData(ref EdmCmd poCmd)
        {
            try
            {
                if (m_vault == null)
                    m_vault = (IEdmVault11)poCmd.mpoVault;
                var props = poCmd.mpoExtra as IEdmTaskProperties;

                object outputPath = props.GetValEx("Office2PDF_OutputPath");
                // An empty stored path shows the default, so a setup saved unchanged stores the
                // default rather than an empty path.
                txt_OutputPath.Text = outputPath == null || string.IsNullOrEmpty(outputPath.ToString()) ? "<SourceFolderPath>\\<FileName>" : outputPath.ToString();
                txt_SecOutputPath.Text = Convert.ToString(props.GetValEx("Office2PDF_SecOutputPath"));
                txt_ErrorLogPath.Text = Convert.ToString(props.GetValEx("Office2PDF_ErrorLogPath"));
                object replace = props.GetValEx("Office2PDF_ReplaceDupe");
                // Replacing is on unless a value is stored; a stored non-empty value must be a
                // bool for the cast.
                chBox_ReplaceDupe.Checked = replace == null || string.IsNullOrEmpty(replace.ToString()) || (bool)replace;

                // The list is rebuilt on each load, so a second load does not double the tokens.
                token_comboBox.Items.Clear();
                token_comboBox.Items.AddRange(new object[] { "<FileName>", "<FileExt>", "<FileRev>", "<FileVer>", "<FileState>", "<SourceFolderPath>", "<RootFolder>" });
                // Date tokens wrap each format in <# #>, vault variables in <% %>.
                token_comboBox.Items.AddRange(Constants.dateFormatMap.Values.Select(f => (object)("<#" + f + "#>")).ToArray());
                if (m_vault != null)
                    token_comboBox.Items.AddRange(m_vault.GetVariableNames().Select(v => (object)("<%" + v + "%>")).ToArray());
                // Index 0 always exists, as the fixed tokens come first.
                token_comboBox.SelectedIndex = 0;

                outputPath_label.Text = TranslationForm.GetString(307, "&Output file path (.pdf is added):");
                btn_InsertToken.Text = TranslationForm.GetString(308, "&Insert");
                secOutputPath_label.Text = TranslationForm.GetString(309, "&Also copy to (optional):");
                errorLogPath_label.Text = TranslationForm.GetString(310, "&Vault folder for the error logs:");
                chBox_ReplaceDupe.Text = TranslationForm.GetString(311, "&Replace a PDF that is in the vault already");
            }
            catch (Exception e)
            {
                // A failure is only logged; controls after the failing step keep their designer
                // values.
                Logger.LogMsg(e.ToString(), Logger.LogLevel.Error);
            }
        }

        public void StoreData(ref EdmCmd poCmd)
        {
            if (m_vault == null)
                m_vault = (IEdmVault11)poCmd.mpoVault;
            var props = poCmd.mpoExtra as IEdmTaskProperties;
            // Without task properties nothing is stored.
            if (props == null)
                return;

            // The texts are stored as typed, empty strings included; an empty second path makes
            // the run skip the second copy.
            props.SetValEx("Office2PDF_OutputPath", txt_OutputPath.Text);
            props.SetValEx("Office2PDF_SecOutputPath", txt_SecOutputPath.Text);
            props.SetValEx("Office2PDF_ErrorLogPath", txt_ErrorLogPath.Text);
            props.SetValEx("Office2PDF_ReplaceDupe", chBox_ReplaceDupe.Checked);
        }

        private void btn_InsertToken_Click(object sender, EventArgs e)
        {
            if (token_comboBox.SelectedItem == null)
                return;
            // The token replaces any selected text and the caret lands after it: "C:\PDF\" with
            // the caret at 7 and <FileName> gives "C:\PDF\<FileName>" with the caret at 17.
            int start = txt_OutputPath.SelectionStart;
            string token = token_comboBox.SelectedItem.ToString();
            txt_OutputPath.Text = txt_OutputPath.Text.Remove(start, txt_OutputPath.SelectionLength).Insert(start, token);
            txt_OutputPath.SelectionStart = start + token.Length;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.outputPath_label = new Label();
            this.txt_OutputPath = new TextBox();
            this.token_comboBox = new FileCardComboBox();
            this.btn_InsertToken = new Button();
            this.secOutputPath_label = new Label();
            this.txt_SecOutputPath = new TextBox();
            this.errorLogPath_label = new Label();
            this.txt_ErrorLogPath = new TextBox();
            this.chBox_ReplaceDupe = new CheckBox();
            this.SuspendLayout();
            this.outputPath_label.AutoSize = true;
            this.outputPath_label.Location = new System.Drawing.Point(15, 14);
            this.outputPath_label.Text = "Output file path (.pdf is added):";
            this.txt_OutputPath.Location = new System.Drawing.Point(15, 36);
            this.txt_OutputPath.Size = new System.Drawing.Size(412, 23);
            this.token_comboBox.Location = new System.Drawing.Point(15, 66);
            this.token_comboBox.Size = new System.Drawing.Size(320, 23);
            this.btn_InsertToken.Location = new System.Drawing.Point(345, 65);
            this.btn_InsertToken.Size = new System.Drawing.Size(82, 25);
            this.btn_InsertToken.Text = "Insert";
            this.btn_InsertToken.Click += new EventHandler(this.btn_InsertToken_Click);
            this.secOutputPath_label.AutoSize = true;
            this.secOutputPath_label.Location = new System.Drawing.Point(15, 104);
            this.secOutputPath_label.Text = "Also copy to (optional):";
            this.txt_SecOutputPath.Location = new System.Drawing.Point(15, 126);
            this.txt_SecOutputPath.Size = new System.Drawing.Size(412, 23);
            this.errorLogPath_label.AutoSize = true;
            this.errorLogPath_label.Location = new System.Drawing.Point(15, 164);
            this.errorLogPath_label.Text = "Vault folder for the error logs:";
            this.txt_ErrorLogPath.Location = new System.Drawing.Point(15, 186);
            this.txt_ErrorLogPath.Size = new System.Drawing.Size(412, 23);
            this.chBox_ReplaceDupe.AutoSize = true;
            this.chBox_ReplaceDupe.Location = new System.Drawing.Point(15, 224);
            this.chBox_ReplaceDupe.Text = "Replace a PDF that is in the vault already";
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.AddRange(new Control[] { this.outputPath_label, this.txt_OutputPath, this.token_comboBox, this.btn_InsertToken,
                this.secOutputPath_label, this.txt_SecOutputPath, this.errorLogPath_label, this.txt_ErrorLogPath, this.chBox_ReplaceDupe });
            this.Name = "OutputFileDetailsPage";
            this.Size = new System.Drawing.Size(446, 383);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
