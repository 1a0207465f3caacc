/*
 * Shows and edits the task's File Explorer menu command settings: a display flag, the command name
 * and its status bar help text. LoadData reads these from the task properties carried in
 * poCmd.mpoExtra into the controls, and fills in default texts when none are stored. StoreData
 * validates the controls and then hands off to SaveSettings, which writes the same three keys
 * back. Both entry points set the m_vault field from poCmd.mpoVault only when it is still null.
 */
using System;
using System.Windows.Forms;
using EPDM.Interop.epdm;
using SWPDFTaskAddIn.Task.Office2PDF.Util;

namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    public partial class MenuCommandPage : TaskSetupPage
    {
        public MenuCommandPage()
        {
            InitializeComponent();
            Name = TranslationForm.GetString(301, "Menu Command");
        }

        /// <summary>
        /// Validation runs only when the box is checked. A blank name or help text sets mbCancel to
        /// 1 and returns before anything is saved. With the box unchecked, the texts are saved as
        /// they stand, even if blank, and mbCancel is left alone.
        /// </summary>
        public void StoreData(ref EdmCmd poCmd)
        {
            Logger.LogMsg(@"cast mpo vault", Logger.LogLevel.Info);
            if (m_vault == null)
                m_vault = (IEdmVault11)poCmd.mpoVault;

            Logger.LogMsg(@"cast to boolean", Logger.LogLevel.Info);
            var displayMenu = chBox_displayMenuCmd.Checked;
            if (displayMenu)
            {
                if (string.IsNullOrEmpty(txt_MenuCmd.Text))
                {
                    MessageBox.Show(
                        TranslationForm.GetString(206, "Menu command name cannot be blank!"),
                        TranslationForm.GetString(207, "Menu command name required"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                    // Returning here skips SaveSettings, so the stored properties keep their
                    // previous values.
                    poCmd.mbCancel = 1;
                    return;
                }

                if (string.IsNullOrEmpty(txt_MenuCmdHelp.Text))
                {
                    MessageBox.Show(
                        TranslationForm.GetString(208, "Status bar help text cannot be blank!"),
                        TranslationForm.GetString(209, "Status bar help text required"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                    poCmd.mbCancel = 1;
                    return;
                }

                // Both texts are present, so the cancel flag is cleared before saving. This
                // happens only on the checked path.
                poCmd.mbCancel = 0;
            }

            SaveSettings(ref poCmd, displayMenu);
        }

        public void LoadData(ref EdmCmd poCmd)
        {
            try
            {
                if (m_vault == null)
                    m_vault = (IEdmVault11)poCmd.mpoVault;

                // If mpoExtra is not an IEdmTaskProperties, the cast gives null and the next
                // GetValEx call throws. The outer catch then logs it.
                var propertyValues = poCmd.mpoExtra as IEdmTaskProperties;
                var displayFlag = false;
                var menuCommand = "";
                var statusBarHelp = "";

                // The key "Office2PDF_" holds the display flag. It is unboxed as bool only when
                // its value is non-null and its string form is non-empty; otherwise the flag stays
                // false.
                if (propertyValues.GetValEx("Office2PDF_") != null && !string.IsNullOrEmpty(propertyValues.GetValEx("Office2PDF_").ToString()))
                    displayFlag = (bool)propertyValues.GetValEx("Office2PDF_");

                if (propertyValues.GetValEx("Office2PDF_MenuCommand") != null)
                    menuCommand = propertyValues.GetValEx("Office2PDF_MenuCommand").ToString();

                if (propertyValues.GetValEx("Office2PDF_HelpText") != null)
                    statusBarHelp = propertyValues.GetValEx("Office2PDF_HelpText").ToString();

                chBox_displayMenuCmd.Checked = displayFlag;

                Constants.ScriptType scriptType;
                // With no stored script type, the page defaults to Office to PDF, so the PDF default
                // texts are shown.
                if (propertyValues.GetValEx("Office2PDF_Script_Type") == null)
                    scriptType = Constants.ScriptType.Office2PDF;
                else
                    scriptType = (Constants.ScriptType)propertyValues.GetValEx("Office2PDF_Script_Type");

                // Any stored script type other than Office2PDF gets the DWG/DXF defaults. For
                // example, with no script type and no stored command, the box shows "Tasks\Convert
                // to PDF".
                if (scriptType == Constants.ScriptType.Office2PDF)
                {
                    txt_MenuCmd.Text = string.IsNullOrEmpty(menuCommand)
                        ? TranslationForm.GetString(75, "Tasks\\Convert to PDF")
                        : menuCommand;
                    txt_MenuCmdHelp.Text = string.IsNullOrEmpty(statusBarHelp)
                        ? TranslationForm.GetString(76, "Converts the selected files to PDF")
                        : statusBarHelp;
                }
                else
                {
                    txt_MenuCmd.Text = string.IsNullOrEmpty(menuCommand)
                        ? TranslationForm.GetString(80, "Tasks\\Convert to DWG/DXF")
                        : menuCommand;
                    txt_MenuCmdHelp.Text = string.IsNullOrEmpty(statusBarHelp)
                        ? TranslationForm.GetString(81, "Converts the selected files to DWG/DXF")
                        : statusBarHelp;
                }

                // Relabels the controls with translated texts that carry & access keys. Any
                // failure here is ignored, so the designer texts stay in place.
                try
                {
                    chBox_displayMenuCmd.Text = TranslationForm.GetString(77, "&Display a menu command in the SOLIDWORKS PDM File Explorer for this task");
                    menuCmd.Text = TranslationForm.GetString(78, "&Menu command:");
                    helpText.Text = TranslationForm.GetString(79, "&Status bar help text:");
                }
                catch
                {
                }
            }
            catch (Exception e)
            {
                // An error logged here leaves the controls with whatever values were set before
                // the failing step.
                Logger.LogMsg(e.ToString(), Logger.LogLevel.Error);
            }
        }

        /// <summary>
        /// Writes the same three keys that LoadData reads back. The script type key is not written
        /// here.
        /// </summary>
        private void SaveSettings(ref EdmCmd poCmd, bool displayMenu)
        {
            Logger.LogMsg("Save Settings:", Logger.LogLevel.Info);

            try
            {
                var propertyValues = poCmd.mpoExtra as IEdmTaskProperties;
                propertyValues.SetValEx("Office2PDF_", displayMenu);
                propertyValues.SetValEx("Office2PDF_MenuCommand", txt_MenuCmd.Text);
                propertyValues.SetValEx("Office2PDF_HelpText", txt_MenuCmdHelp.Text);
            }
            catch (Exception e)
            {
                // A failed write is only logged: the caller is not told, and mbCancel is not
                // changed.
                Logger.LogMsg(e.ToString(), Logger.LogLevel.Error);
            }
        }
    }
}
