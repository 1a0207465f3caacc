/*
 * A settings page for converting Excel workbooks to PDF: it shows the sheet range,
 * document-properties, print-area and allow-user options in the designer controls. LoadData fills
 * those controls from task properties stored under string keys, keeping defaults for any key that
 * is missing or blank. StoreData writes the control states back under the same seven keys, as
 * booleans or, for the two range numbers, as strings that LoadData converts back to integers. Any
 * renamed key must be changed in both methods.
 */
using System;
using EPDM.Interop.epdm;
using SWPDFTaskAddIn.Task.Office2PDF.Util;

namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    public partial class ExcelOptions : TaskSetupPage
    {
        public ExcelOptions()
        {
            // The designer controls must exist before LoadData or StoreData touch them.
            InitializeComponent();
        }

        /// <summary>
        /// With no property set, it shows the defaults, hides the allow-user box and enables every
        /// other control. A stored flag that is not a boolean makes its cast throw; the outer catch
        /// logs it and skips all later assignments.
        /// </summary>
        internal void LoadData(ref IEdmTaskProperties mpoExtra)
        {
            try
            {
                // Defaults: all sheets selected, range 1 to 1, every other option off.
                bool _AllSheets = true;
                bool _ExcelSheetRange = false;
                bool _IgnoredPrintArea = false;
                bool _pbAllowUser = false;
                bool _DocumentProp = false;
                int _PageFrom = 1;
                int _ExcelSheetRangeTo = 1;

                if (mpoExtra != null)
                {
                    dynamic allPage = mpoExtra.GetValEx("Office2PDF_MSExcAllPage");
                    // A value that exists but prints as an empty string is treated like a missing
                    // one, so the default stays.
                    if (allPage != null && !string.IsNullOrEmpty(allPage.ToString()))
                    {
                        _AllSheets = (bool)allPage;
                    }

                    dynamic specPage = mpoExtra.GetValEx("Office2PDF_MSExcSpecPage");
                    if (specPage != null && !string.IsNullOrEmpty(specPage.ToString()))
                    {
                        _ExcelSheetRange = (bool)specPage;
                    }

                    dynamic allowUser = mpoExtra.GetValEx("Office2PDF_MSExcelAllowUSer");
                    if (allowUser != null && !string.IsNullOrEmpty(allowUser.ToString()))
                    {
                        _pbAllowUser = (bool)allowUser;
                    }

                    dynamic docProp = mpoExtra.GetValEx("Office2PDF_MSExcelDocProp");
                    if (docProp != null && !string.IsNullOrEmpty(docProp.ToString()))
                    {
                        _DocumentProp = (bool)docProp;
                    }

                    dynamic pageStart = mpoExtra.GetValEx("Office2PDF_MSExcSpecPageStart");
                    if (pageStart != null && !string.IsNullOrEmpty(pageStart.ToString()))
                    {
                        // This accepts the string form written by StoreData, for example "5"
                        // becomes 5.
                        _PageFrom = Convert.ToInt32(pageStart);
                    }

                    dynamic pageEnd = mpoExtra.GetValEx("Office2PDF_MSExcSpecPageEnd");
                    if (pageEnd != null && !string.IsNullOrEmpty(pageEnd.ToString()))
                    {
                        _ExcelSheetRangeTo = Convert.ToInt32(pageEnd);
                    }

                    dynamic printArea = mpoExtra.GetValEx("Office2PDF_MSExcelPrintArea");
                    if (printArea != null && !string.IsNullOrEmpty(printArea.ToString()))
                    {
                        _IgnoredPrintArea = (bool)printArea;
                    }
                }
                else
                {
                    // Only the allow-user box is hidden when there is no property set; the other
                    // controls are enabled explicitly.
                    ExcelAllowUserChangeRadioButton.Visible = false;
                    ExcelAllSheetsradioButton.Enabled = true;
                    ExcelSheetRangeradioButton.Enabled = true;
                    ExcelSpecPageEndUPDown.Enabled = true;
                    ExcelSpecPageStartUPDown.Enabled = true;
                    ExcelDocProp_checkBox.Enabled = true;
                    ExcelIgnorePrintAreacheckBox.Enabled = true;
                }

                // Both radio buttons sit directly on this page, so checking one unchecks the
                // other; if both stored flags are true, the range button, set second, ends up
                // checked.
                ExcelAllSheetsradioButton.Checked = _AllSheets;
                ExcelSheetRangeradioButton.Checked = _ExcelSheetRange;
                // NumericUpDown rejects values outside 1 to 1000 with an exception; the outer
                // catch logs it and the remaining controls keep their designer state.
                ExcelSpecPageEndUPDown.Value = _ExcelSheetRangeTo;
                ExcelSpecPageStartUPDown.Value = _PageFrom;
                ExcelAllowUserChangeRadioButton.Checked = _pbAllowUser;
                ExcelDocProp_checkBox.Checked = _DocumentProp;
                ExcelIgnorePrintAreacheckBox.Checked = _IgnoredPrintArea;
                // A failure while translating labels is ignored, leaving the designer text in
                // place.
                try
                {
                    // Each call passes a numeric id and the English text the designer shows for
                    // the same control.
                    SlideSelection_text.Text = TranslationForm.GetString(26, "Sheet Selection");
                    ExcelAllSheetsradioButton.Text = TranslationForm.GetString(27, "&All Sheets/ Entire Workbook");
                    ExcelSheetRangeradioButton.Text = TranslationForm.GetString(28, "&Sheet(s) From:");
                    To_text.Text = TranslationForm.GetString(29, "To:");
                    ExcelAllowUserChangeRadioButton.Text = TranslationForm.GetString(30, "A&llow user to change export settings");
                    ExcelDocProp_checkBox.Text = TranslationForm.GetString(31, "&Document Properties");
                    ExcelIgnorePrintAreacheckBox.Text = TranslationForm.GetString(32, "&Ignore Print Areas in sheets if exist.");
                }
                catch { }
            }
            catch (Exception ex)
            {
                Logger.LogMsg(ex.ToString(), Logger.LogLevel.Error);
            }
        }

        internal void StoreData(IEdmTaskProperties mpoExtra)
        {
            // Without a target there is nothing to write, so the controls are left unsaved.
            if (mpoExtra == null)
            {
                return;
            }

            mpoExtra.SetValEx("Office2PDF_MSExcAllPage", ExcelAllSheetsradioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_MSExcSpecPage", ExcelSheetRangeradioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_MSExcelAllowUSer", ExcelAllowUserChangeRadioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_MSExcelDocProp", ExcelDocProp_checkBox.Checked);
            // The range numbers are saved as text, for example 3 becomes "3".
            mpoExtra.SetValEx("Office2PDF_MSExcSpecPageStart", ExcelSpecPageStartUPDown.Value.ToString());
            mpoExtra.SetValEx("Office2PDF_MSExcSpecPageEnd", ExcelSpecPageEndUPDown.Value.ToString());
            mpoExtra.SetValEx("Office2PDF_MSExcelPrintArea", ExcelIgnorePrintAreacheckBox.Checked);
        }
        /// <summary>
        /// Writes the same seven keys, in the same value forms, to a task instance instead of task
        /// properties.
        /// </summary>
        internal void StoreData(IEdmTaskInstance mpoExtra)
        {
            if (mpoExtra == null)
            {
                return;
            }

            mpoExtra.SetValEx("Office2PDF_MSExcAllPage", ExcelAllSheetsradioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_MSExcSpecPage", ExcelSheetRangeradioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_MSExcelAllowUSer", ExcelAllowUserChangeRadioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_MSExcelDocProp", ExcelDocProp_checkBox.Checked);
            mpoExtra.SetValEx("Office2PDF_MSExcSpecPageStart", ExcelSpecPageStartUPDown.Value.ToString());
            mpoExtra.SetValEx("Office2PDF_MSExcSpecPageEnd", ExcelSpecPageEndUPDown.Value.ToString());
            mpoExtra.SetValEx("Office2PDF_MSExcelPrintArea", ExcelIgnorePrintAreacheckBox.Checked);
        }

        private void ExcelSpecPageStartUPDown_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Both up-down controls use this handler; swallowing '.', ',' and '-' keeps typed
            // input to whole positive numbers.
            if (e.KeyChar.Equals('.') || e.KeyChar.Equals(',') || e.KeyChar.Equals('-'))
            {
                e.Handled = true; //deactivate
            }
        }
    }
}
