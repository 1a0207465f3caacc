/*
 * Moves the PowerPoint export settings between this options panel and the task's stored values.
 * LoadData reads eight keys, keeps a default for each value that is null or blank, and copies the
 * results into the controls before applying translated captions. Both StoreData overloads write
 * the same eight keys back, one to task properties and one to a task instance. A key must be
 * spelled identically in loading and storing, including "Office2PDF_MSPPTAllowUSer". Both number
 * boxes share one key-press filter.
 */
using System;
using System.Windows.Forms;

namespace SWPDFTaskAddIn.Task.Office2PDF.UI
{
    public partial class PPTOptions : TaskSetupPage
    {
        public PPTOptions()
        {
            // This must run before LoadData, because LoadData assigns to the controls created
            // here.
            InitializeComponent();
        }

        #region methods

        /// <summary>
        /// Load Data Based on Extra Properties
        /// </summary>
        /// <param name="mpoExtra"></param>
        internal void LoadData(ref EPDM.Interop.epdm.IEdmTaskProperties mpoExtra)
        {
            try
            {
                // These defaults mean all slides, a range of 1 to 1 and every option off. Each one
                // applies when its key is missing or blank.
                bool bAllPages = true;
                bool bSpecPage = false;
                bool bAllowUser = false;
                bool bDocProp = false;
                bool bFrame = false;
                bool bIncHidden = false;
                int SpecPageStart = 1;
                int SpecPageEnd = 1;

                // A null object has no stored values, so only the defaults are shown and the
                // allow-user option is hidden.
                if (mpoExtra != null)
                {
                    // If any read or cast in this block throws, the outer catch logs it and none
                    // of the control assignments below run.
                    dynamic oAllPage = mpoExtra.GetValEx("Office2PDF_MSPPTAllPage");
                    if (oAllPage != null && !string.IsNullOrEmpty(oAllPage.ToString()))
                    {
                        bAllPages = (bool)oAllPage;
                    }

                    dynamic oSpecPage = mpoExtra.GetValEx("Office2PDF_MSPPTSpecPage");
                    if (oSpecPage != null && !string.IsNullOrEmpty(oSpecPage.ToString()))
                    {
                        bSpecPage = (bool)oSpecPage;
                    }

                    dynamic oAllowUser = mpoExtra.GetValEx("Office2PDF_MSPPTAllowUSer");
                    if (oAllowUser != null && !string.IsNullOrEmpty(oAllowUser.ToString()))
                    {
                        bAllowUser = (bool)oAllowUser;
                    }

                    dynamic oDocProp = mpoExtra.GetValEx("Office2PDF_MSPPTDocProp");
                    if (oDocProp != null && !string.IsNullOrEmpty(oDocProp.ToString()))
                    {
                        bDocProp = (bool)oDocProp;
                    }

                    dynamic oSpecPageStart = mpoExtra.GetValEx("Office2PDF_MSPPTSpecPageStart");
                    if (oSpecPageStart != null && !string.IsNullOrEmpty(oSpecPageStart.ToString()))
                    {
                        // The range values are read back from the strings StoreData wrote. For
                        // example, "5" becomes 5.
                        SpecPageStart = Convert.ToInt32(oSpecPageStart);
                    }

                    dynamic oSpecPageEnd = mpoExtra.GetValEx("Office2PDF_MSPPTSpecPageEnd");
                    if (oSpecPageEnd != null && !string.IsNullOrEmpty(oSpecPageEnd.ToString()))
                    {
                        SpecPageEnd = Convert.ToInt32(oSpecPageEnd);
                    }

                    dynamic oFrame = mpoExtra.GetValEx("Office2PDF_MSPPTFrameSlides");
                    if (oFrame != null && !string.IsNullOrEmpty(oFrame.ToString()))
                    {
                        bFrame = (bool)oFrame;
                    }

                    dynamic oIncHidden = mpoExtra.GetValEx("Office2PDF_MSPPTIncHiddenSlides");
                    if (oIncHidden != null && !string.IsNullOrEmpty(oIncHidden.ToString()))
                    {
                        bIncHidden = (bool)oIncHidden;
                    }
                }
                else
                {
                    // Only in this case are the controls explicitly enabled and the allow-user
                    // checkbox hidden.
                    AllowUserChangescheckBox.Visible = false;
                    PPTAllSlidesradioButton.Enabled = true;
                    PPTSlideRangeRadioButton.Enabled = true;
                    PPTDocPropCheckBox.Enabled = true;
                    PPTSpecPageEndUPDown.Enabled = true;
                    PPTSpecPageStartUPDown.Enabled = true;
                    FrameSlides_checkBox.Enabled = true;
                    IncludeHiddenSlidecheckBox.Enabled = true;
                }

                // The radio buttons share one container, and setting one to true unchecks the
                // other. If both keys hold true, the range button ends up checked because it is
                // assigned second.
                PPTAllSlidesradioButton.Checked = bAllPages;
                PPTSlideRangeRadioButton.Checked = bSpecPage;
                // NumericUpDown.Value throws outside the designer's range of 1 to 1000, so a
                // stored 0 ends the load in the catch. This code does not check that start is no
                // greater than end.
                PPTSpecPageEndUPDown.Value = SpecPageEnd;
                PPTSpecPageStartUPDown.Value = SpecPageStart;
                AllowUserChangescheckBox.Checked = bAllowUser;
                PPTDocPropCheckBox.Checked = bDocProp;
                FrameSlides_checkBox.Checked = bFrame;
                IncludeHiddenSlidecheckBox.Checked = bIncHidden;

                // Translation errors are ignored, so each caption keeps its designer text. Indices
                // 4 to 11 are each paired with their English fallback.
                try
                {
                    SlideSelection_text.Text = TranslationForm.GetString(4, "Slide Selection");
                    PPTAllSlidesradioButton.Text = TranslationForm.GetString(5, "&All Slides");
                    PPTSlideRangeRadioButton.Text = TranslationForm.GetString(6, "&Slide(s) From:");
                    AllowUserChangescheckBox.Text = TranslationForm.GetString(7, "A&llow user to change export settings");
                    PPTDocPropCheckBox.Text = TranslationForm.GetString(8, "&Document Properties");
                    Tolabel.Text = TranslationForm.GetString(9, "To:");
                    FrameSlides_checkBox.Text = TranslationForm.GetString(10, "&Frame Slides");
                    IncludeHiddenSlidecheckBox.Text = TranslationForm.GetString(11, "&Include hidden slides");
                }
                catch
                { }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the panel stays open with whatever values
                // were applied before the failure.
                Util.Logger.LogMsg(ex.ToString(), Util.Logger.LogLevel.Error);
            }

        }

        /// <summary>
        /// Stores the data in mpoExtra
        /// </summary>
        /// <param name="mpoExtra"></param>
        internal void StoreData(EPDM.Interop.epdm.IEdmTaskProperties mpoExtra)
        {
            // With a null target, nothing is written.
            if (mpoExtra == null)
                return;

            mpoExtra.SetValEx("Office2PDF_MSPPTAllPage", PPTAllSlidesradioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_MSPPTSpecPage", PPTSlideRangeRadioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_MSPPTAllowUSer", AllowUserChangescheckBox.Checked);
            mpoExtra.SetValEx("Office2PDF_MSPPTDocProp", PPTDocPropCheckBox.Checked);
            // The range bounds are stored as strings while the flags are stored as booleans.
            // LoadData converts the bounds back with Convert.ToInt32.
            mpoExtra.SetValEx("Office2PDF_MSPPTSpecPageStart", Convert.ToString(PPTSpecPageStartUPDown.Value));
            mpoExtra.SetValEx("Office2PDF_MSPPTSpecPageEnd", Convert.ToString(PPTSpecPageEndUPDown.Value));
            mpoExtra.SetValEx("Office2PDF_MSPPTFrameSlides", FrameSlides_checkBox.Checked);
            mpoExtra.SetValEx("Office2PDF_MSPPTIncHiddenSlides", IncludeHiddenSlidecheckBox.Checked);
        }

        /// <summary>
        /// Stores the data in mpoExtra
        /// </summary>
        /// <param name="mpoExtra"></param>
        internal void StoreData(EPDM.Interop.epdm.IEdmTaskInstance mpoExtra)
        {
            // This uses the same keys and value formats as the overload above but writes to a task
            // instance. A change to one overload should be made in both.
            if (mpoExtra == null)
                return;

            mpoExtra.SetValEx("Office2PDF_MSPPTAllPage", PPTAllSlidesradioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_MSPPTSpecPage", PPTSlideRangeRadioButton.Checked);
            mpoExtra.SetValEx("Office2PDF_MSPPTAllowUSer", AllowUserChangescheckBox.Checked);
            mpoExtra.SetValEx("Office2PDF_MSPPTDocProp", PPTDocPropCheckBox.Checked);
            mpoExtra.SetValEx("Office2PDF_MSPPTSpecPageStart", Convert.ToString(PPTSpecPageStartUPDown.Value));
            mpoExtra.SetValEx("Office2PDF_MSPPTSpecPageEnd", Convert.ToString(PPTSpecPageEndUPDown.Value));
            mpoExtra.SetValEx("Office2PDF_MSPPTFrameSlides", FrameSlides_checkBox.Checked);
            mpoExtra.SetValEx("Office2PDF_MSPPTIncHiddenSlides", IncludeHiddenSlidecheckBox.Checked);
        }

        /// <summary>
        /// Both spinners use this handler. It blocks '.', ',' and '-' so typed input stays a whole,
        /// non-negative number, and every other key reaches the control unchanged.
        /// </summary>
        private void PPTSpecPageStartUPDown_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.Equals('.') || e.KeyChar.Equals(',') || e.KeyChar.Equals('-'))
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
