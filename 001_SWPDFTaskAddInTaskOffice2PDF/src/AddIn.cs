/*
 * Connects the task to the vault: it names the add-in, hooks six task commands and routes each of
 * them from OnCmd. Setup builds four option pages and keeps them in fields, so the setup's OK
 * stores from the same page objects and then sets or clears the menu command. Launch likewise
 * keeps the Word, Excel, PowerPoint and DWG/DXF pages it showed, so the launch OK can write the
 * user's choices into the task instance. A run is handed to a new PdfTaskExecutor, and the details
 * command shows the output-file page. Any exception is logged, and only a failed run also gets a
 * failed status.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EPDM.Interop.epdm;
using SWPDFTaskAddIn.Task.Office2PDF.UI;
using SWPDFTaskAddIn.Task.Office2PDF.Util;

namespace SWPDFTaskAddIn.Task.Office2PDF
{
    /// <summary>
    /// The class the vault loads: it sets up the PDF-conversion task with its pages, shows at launch
    /// the options the setup lets the user change, runs the task and shows what a run made.
    /// </summary>
    [ComVisible(true)]
    [Guid("6D1F3C5E-2B8A-4F07-9C41-8E5A0B7D2F93")]
    public class AddIn : IEdmAddIn5
    {
        /// <summary>The ID of the task's menu command in the vault's file explorer.</summary>
        internal const int MenuCmdID = 1;

        /// <summary>
        /// The setup pages live from OnTaskSetup to OnTaskSetupButton, which stores from these same
        /// objects; the button handler needs OnTaskSetup to have run on this object first, or it
        /// reaches a null page and OnCmd only logs the exception.
        /// </summary>
        private MenuCommandPage menuPage;
        private MSOfficeOptions officePage;
        private DWGDXFOptions dwgPage;
        private OutputFileDetailsPage outputPage;
        /// <summary>
        /// The launch pages live from OnTaskLaunch to OnTaskLaunchButton; each stays null when the
        /// setup lets the user change nothing on it, and a null page stores nothing.
        /// </summary>
        private WordOptions launchWord;
        private ExcelOptions launchExcel;
        private PPTOptions launchPPT;
        private DWGDXFOptions launchDwg;

        public void GetAddInInfo(ref EdmAddInInfo poInfo, IEdmVault5 poVault, IEdmCmdMgr5 poCmdMgr)
        {
            poInfo.mbsAddInName = TranslationForm.GetString(1, "Office2PDF task");
            poInfo.mbsCompany = "SWPDFTaskAddIn";
            poInfo.mbsDescription = TranslationForm.GetString(2, "Converts office and DWG/DXF files to PDF and checks the PDFs into the vault");
            // Only the major part of the assembly version is reported, e.g. 3 for 3.2.0.0.
            poInfo.mlAddInVersion = GetType().Assembly.GetName().Version.Major;

            // Without a hook the vault does not pass that command to OnCmd, so each case of the
            // switch there needs its hook here.
            poCmdMgr.AddHook(EdmCmdType.EdmCmd_TaskSetup);
            poCmdMgr.AddHook(EdmCmdType.EdmCmd_TaskSetupButton);
            poCmdMgr.AddHook(EdmCmdType.EdmCmd_TaskLaunch);
            poCmdMgr.AddHook(EdmCmdType.EdmCmd_TaskLaunchButton);
            poCmdMgr.AddHook(EdmCmdType.EdmCmd_TaskRun);
            poCmdMgr.AddHook(EdmCmdType.EdmCmd_TaskDetails);
        }

        public void OnCmd(ref EdmCmd poCmd, ref EdmCmdData[] ppoData)
        {
            try
            {
                switch (poCmd.meCmdType)
                {
                    case EdmCmdType.EdmCmd_TaskSetup:
                        OnTaskSetup(ref poCmd);
                        break;
                    case EdmCmdType.EdmCmd_TaskSetupButton:
                        OnTaskSetupButton(ref poCmd);
                        break;
                    case EdmCmdType.EdmCmd_TaskLaunch:
                        OnTaskLaunch(ref poCmd);
                        break;
                    case EdmCmdType.EdmCmd_TaskLaunchButton:
                        OnTaskLaunchButton(ref poCmd);
                        break;
                    case EdmCmdType.EdmCmd_TaskRun:
                        // A new executor for each run, holding the vault and the instance being
                        // run.
                        new PdfTaskExecutor((IEdmVault11)poCmd.mpoVault, (IEdmTaskInstance)poCmd.mpoExtra).Run(ref poCmd, ppoData);
                        break;
                    case EdmCmdType.EdmCmd_TaskDetails:
                        IEdmTaskInstance instance = (IEdmTaskInstance)poCmd.mpoExtra;
                        TaskDetailsPage details = new TaskDetailsPage();
                        details.LoadData(ref instance, (IEdmVault11)poCmd.mpoVault);
                        // The details view shows only the output-file page, filled from this task
                        // instance.
                        instance.SetSetupPages(new[] { Page(details, TranslationForm.GetString(312, "Output files")) });
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMsg(ex.ToString(), Logger.LogLevel.Error);
                // Only a run gets a failed status with the exception's message; for the other
                // commands the error is only logged.
                if (poCmd.meCmdType == EdmCmdType.EdmCmd_TaskRun)
                    ((IEdmTaskInstance)poCmd.mpoExtra).SetStatus(EdmTaskStatus.EdmTaskStat_DoneFailed, ex.Message);
            }
        }

        /// <summary>Hands the vault the setup pages, each filled from the task's properties.</summary>
        private void OnTaskSetup(ref EdmCmd poCmd)
        {
            IEdmTaskProperties props = (IEdmTaskProperties)poCmd.mpoExtra;
            // The pages and the run tell an office task from a DWG/DXF one by this value; this add-in
            // sets up the PDF conversion.
            if (props.GetValEx("Office2PDF_Script_Type") == null)
                props.SetValEx("Office2PDF_Script_Type", Constants.ScriptType.Office2PDF);

            menuPage = new MenuCommandPage();
            menuPage.LoadData(ref poCmd);
            officePage = new MSOfficeOptions();
            officePage.LoadData(ref poCmd);
            dwgPage = new DWGDXFOptions();
            // The height the DWG page hands back is not used here.
            int height = 0;
            dwgPage.LoadData(ref poCmd, ref height);
            outputPage = new OutputFileDetailsPage();
            outputPage.LoadData(ref poCmd);
            props.SetSetupPages(new[] { Page(menuPage), Page(officePage), Page(dwgPage), Page(outputPage) });
        }

        /// <summary>The setup's OK: each page stores its values, and the menu command is set from them.</summary>
        private void OnTaskSetupButton(ref EdmCmd poCmd)
        {
            IEdmTaskProperties props = (IEdmTaskProperties)poCmd.mpoExtra;
            menuPage.StoreData(ref poCmd);
            // A refused page (an empty menu text) keeps the setup open, with nothing more stored.
            if (poCmd.mbCancel != 0)
                return;
            officePage.StoreData(ref poCmd);
            dwgPage.StoreData(ref poCmd);
            outputPage.StoreData(ref poCmd);

            // Only a stored bool true under this key adds the menu command; anything else, a
            // missing value included, clears the list.
            object displayMenu = props.GetValEx("Office2PDF_");
            if (displayMenu is bool && (bool)displayMenu)
            {
                props.SetMenuCmds(new[]
                {
                    new EdmTaskMenuCmd
                    {
                        // The command's text and status-bar help are the values the menu page has
                        // just stored.
                        mlCmdID = MenuCmdID,
                        mbsMenuString = Convert.ToString(props.GetValEx("Office2PDF_MenuCommand")),
                        mbsStatusBarHelp = Convert.ToString(props.GetValEx("Office2PDF_HelpText")),
                    }
                });
            }
            else
            {
                props.SetMenuCmds(new EdmTaskMenuCmd[0]);
            }
        }

        /// <summary>
        /// The launch, from the menu command or otherwise, on the selected files: shows the options
        /// the setup lets the user change, empty when it lets them change none.
        /// </summary>
        private void OnTaskLaunch(ref EdmCmd poCmd)
        {
            IEdmTaskInstance instance = (IEdmTaskInstance)poCmd.mpoExtra;
            // Null properties make WordOptions start from its defaults (all pages, options off)
            // and hide its allow-user box.
            IEdmTaskProperties noProps = null;
            List<EdmTaskSetupPage> pages = new List<EdmTaskSetupPage>();
            launchWord = Allowed(instance, "Office2PDF_MSWordAllowUSer") ? new WordOptions() : null;
            launchExcel = Allowed(instance, "Office2PDF_MSExcelAllowUSer") ? new ExcelOptions() : null;
            launchPPT = Allowed(instance, "Office2PDF_MSPPTAllowUSer") ? new PPTOptions() : null;
            launchWord?.LoadData(ref noProps);
            launchExcel?.LoadData(ref noProps);
            launchPPT?.LoadData(ref noProps);
            if (launchWord != null)
                pages.Add(Page(launchWord, "Word"));
            if (launchExcel != null)
                pages.Add(Page(launchExcel, "Excel"));
            if (launchPPT != null)
                pages.Add(Page(launchPPT, "PowerPoint"));

            // The three flags go onto the page before LoadData, and the page is shown only when at
            // least one is set; otherwise launchDwg is nulled so the launch OK stores nothing for
            // DWG/DXF.
            launchDwg = new DWGDXFOptions
            {
                Allow_UserSheet = Allowed(instance, "Office2PDF_DWGAllowUserSheet"),
                Allow_UserPaper = Allowed(instance, "Office2PDF_DWGAllowUserPaper"),
                Allow_UserRef = Allowed(instance, "Office2PDF_DWGAllowUserRef"),
            };
            if (launchDwg.Allow_UserSheet || launchDwg.Allow_UserPaper || launchDwg.Allow_UserRef)
            {
                int height = 0;
                launchDwg.LoadData(ref poCmd, ref height);
                pages.Add(Page(launchDwg));
            }
            else
            {
                launchDwg = null;
            }
            // With no option allowed this hands the vault an empty page array.
            instance.SetSetupPages(pages.ToArray());
        }

        /// <summary>The launch page's OK: the options the user changed go into the task instance.</summary>
        private void OnTaskLaunchButton(ref EdmCmd poCmd)
        {
            IEdmTaskInstance instance = (IEdmTaskInstance)poCmd.mpoExtra;
            // Only pages shown at launch are non-null, so only their values reach the instance.
            launchWord?.StoreData(instance);
            launchExcel?.StoreData(instance);
            launchPPT?.StoreData(instance);
            launchDwg?.StoreData(instance);
        }

        /// <summary>
        /// True only for a stored bool true; a missing value or one of any other type counts as not
        /// allowed.
        /// </summary>
        private static bool Allowed(IEdmTaskInstance instance, string key)
        {
            object value = instance.GetValEx(key);
            return value is bool && (bool)value;
        }

        private static EdmTaskSetupPage Page(Control page, string name = null)
        {
            // The page name falls back to the control's Name; reading Handle creates the control's
            // window when it has none yet, so the vault gets a window to show.
            return new EdmTaskSetupPage { mbsPageName = name ?? page.Name, mlPageHwnd = page.Handle.ToInt32(), mpoPageImpl = page };
        }
    }
}
