/*
 * Drives the Office2PDF task add-in through OnCmd calls in the order the task host sends them,
 * then checks the PDFs, logs and details it produces. Each test instance builds a vault folder
 * with one Word and one DWG file, points the vault root variable at it, logs in and registers the
 * add-in. Setup stores values and sends setup and OK. LaunchAndRun sends launch, launch OK and run
 * on one task instance. Details reads the grid of the details page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EPDM.Interop.epdm;
using SWPDFTaskAddIn.Task.Office2PDF;
using Xunit;

namespace TaskAddIn.Tests
{
    /// <summary>
    /// The task as the vault's task host drives it: setup (pages filled from the task's values, then
    /// their OK), launch on files of a plain vault folder, run, details. One class, so that the tests
    /// that point EPDM_VAULT_ROOT at their own vault do not run at once.
    /// </summary>
    public class TaskRunTests : IDisposable
    {
        /// <summary>
        /// The vault is the Vault subfolder of a fresh GUID folder, so Dispose deletes the parent
        /// and everything under it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "TaskAddInTests", Guid.NewGuid().ToString("N"), "Vault");
        private readonly EdmVault5 vault = new EdmVault5();
        private readonly AddIn addIn = new AddIn();
        private readonly EdmTaskProperties props;

        public TaskRunTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "Docs"));
            Directory.CreateDirectory(Path.Combine(root, "Drawings"));
            File.WriteAllText(Path.Combine(root, "Docs", "report.docx"), "report");
            File.WriteAllText(Path.Combine(root, "Drawings", "plan.dwg"), "plan");
            // The variable is set before LoginAuto and before any lookup by path under root.
            Environment.SetEnvironmentVariable(EdmVault5.RootVariable, root);
            vault.LoginAuto("Vault", 0);
            props = new EdmTaskProperties(vault, "Convert to PDF");
            EdmAddInInfo info = new EdmAddInInfo();
            addIn.GetAddInInfo(ref info, vault, new EdmCmdMgr());
        }

        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(root), true);
        }

        [Fact]
        public void WordAndDwgFilesEndInPdfsAtTheSetupPathsCheckedIntoTheVault()
        {
            // The output path <RootFolder>/PDF/<FileName>_<FileVer> yields report_1.pdf and
            // plan_1.pdf for the files at version 1, as asserted below.
            Setup(new Dictionary<string, object>
            {
                ["Office2PDF_OutputPath"] = "<RootFolder>/PDF/<FileName>_<FileVer>",
                ["Office2PDF_ErrorLogPath"] = "Logs",
                ["Office2PDF_"] = true,
                ["Office2PDF_MenuCommand"] = "Tasks\\PDF",
                ["Office2PDF_MSWordAllPage"] = false,
                ["Office2PDF_MSWordSpecPage"] = true,
                ["Office2PDF_MSWordSpecPageStart"] = "2",
                ["Office2PDF_MSWordSpecPageEnd"] = "3",
                ["Office2PDF_DWGOverrideSettings"] = true,
                ["Office2PDF_DWGAllPage"] = false,
                ["Office2PDF_DWGSpecPage"] = true,
                ["Office2PDF_DWGNamedSheet"] = "A,B",
            });
            // The menu command value becomes the task's only menu entry.
            Assert.Equal("Tasks\\PDF", props.MenuCmds.Single().mbsMenuString);

            EdmTaskInstance instance = LaunchAndRun("Docs/report.docx", "Drawings/plan.dwg");

            Assert.Equal(EdmTaskStatus.EdmTaskStat_DoneOK, instance.Status);
            // The progress position ends at 2, one step per file run.
            Assert.Equal(2, instance.ProgressPos);
            string wordPdf = Path.Combine(root, "PDF", "report_1.pdf"), dwgPdf = Path.Combine(root, "PDF", "plan_1.pdf");
            // The outputs name the page range and sheets applied, showing that the setup values
            // reached each conversion.
            Assert.Contains("(Pages: 2 to 3)", File.ReadAllText(wordPdf));
            Assert.Contains("(Sheets: A, B)", File.ReadAllText(dwgPdf));
            foreach (string pdf in new[] { wordPdf, dwgPdf })
            {
                IEdmFolder5 folder;
                IEdmFile5 file = vault.GetFileFromPath(pdf, out folder);
                // Each PDF must be found in the vault and not locked, that is, checked in after
                // the run.
                Assert.False(file.IsLocked);
            }
            // With an error log path, the run writes a log named after the instance GUID in that
            // folder under the vault root.
            Assert.True(File.Exists(Path.Combine(root, "Logs", instance.InstanceGUID + ".log")));
            Assert.Equal(new[] { "report_1.pdf", "plan_1.pdf" }, Details(instance));
        }

        [Fact]
        public void LaunchShowsTheOptionsTheSetupLetsTheUserChangeAndTheRunUsesThem()
        {
            Setup(new Dictionary<string, object>
            {
                ["Office2PDF_OutputPath"] = "<SourceFolderPath>/<FileName>",
                ["Office2PDF_MSWordAllPage"] = false,
                ["Office2PDF_MSWordSpecPage"] = true,
                ["Office2PDF_MSWordSpecPageStart"] = "2",
                ["Office2PDF_MSWordSpecPageEnd"] = "3",
                ["Office2PDF_MSWordAllowUSer"] = true,
            });

            EdmTaskInstance instance = LaunchAndRun("Docs/report.docx");

            Assert.Equal("Word", launchPages.Single().mbsPageName);
            // The run prints all pages, not the setup's 2 to 3, so the values held by the launch
            // page win over those stored at setup.
            Assert.Contains("(Pages: all)", File.ReadAllText(Path.Combine(root, "Docs", "report.pdf")));
        }

        [Fact]
        public void ARunWithNoErrorLogPathLogsTheErrorAndGoesOn()
        {
            Setup(new Dictionary<string, object> { ["Office2PDF_OutputPath"] = "<RootFolder>/PDF/<FileName>" });
            // The add-in's own log outlives runs, so the matching lines are counted first and the
            // run must add exactly one.
            string log = Path.Combine(SWPDFTaskAddIn.Task.Office2PDF.Util.Logger.GetFolder(), SWPDFTaskAddIn.Task.Office2PDF.Util.Logger.GetFileName());
            int before = LogLines(log, "Vault Log path has not been defined!");

            EdmTaskInstance instance = LaunchAndRun("Docs/report.docx");

            Assert.Equal(EdmTaskStatus.EdmTaskStat_DoneOK, instance.Status);
            Assert.Equal(before + 1, LogLines(log, "Vault Log path has not been defined!"));
            // A missing log path does not stop the conversion: the run ends DoneOK with its PDF
            // listed.
            Assert.Equal(new[] { "report.pdf" }, Details(instance));
        }

        [Fact]
        public void AScriptThatFailsToCompileFailsThatFileAndTheRunReportsIt()
        {
            // The named sheets go into the script as they are, so a quote in one breaks its VB source.
            Setup(new Dictionary<string, object>
            {
                ["Office2PDF_OutputPath"] = "<RootFolder>/PDF/<FileName>",
                ["Office2PDF_ErrorLogPath"] = "Logs",
                ["Office2PDF_DWGOverrideSettings"] = true,
                ["Office2PDF_DWGAllPage"] = false,
                ["Office2PDF_DWGSpecPage"] = true,
                ["Office2PDF_DWGNamedSheet"] = "A\"B",
            });

            // The DWG goes first, so the Word file must still convert after the failure.
            EdmTaskInstance instance = LaunchAndRun("Drawings/plan.dwg", "Docs/report.docx");

            // One failed file makes the whole instance DoneFailed, the status message names that
            // file, and only the Word PDF is listed.
            Assert.Equal(EdmTaskStatus.EdmTaskStat_DoneFailed, instance.Status);
            Assert.StartsWith("plan.dwg: The script does not compile", instance.StatusMessage);
            Assert.False(File.Exists(Path.Combine(root, "PDF", "plan.pdf")));
            Assert.Equal(new[] { "report.pdf" }, Details(instance));
        }

        /// <summary>
        /// Set by LaunchAndRun after the launch command, so tests can check which pages launch
        /// offered.
        /// </summary>
        private EdmTaskSetupPage[] launchPages;

        /// <summary>The task's values as an earlier setup left them, then the setup pages and their OK.</summary>
        private void Setup(Dictionary<string, object> values)
        {
            // Values are stored before the setup command, since the pages are filled from them.
            foreach (KeyValuePair<string, object> value in values)
                props.SetValEx(value.Key, value.Value);
            EdmCmdData[] none = new EdmCmdData[0];
            EdmCmd cmd = new EdmCmd { meCmdType = EdmCmdType.EdmCmd_TaskSetup, mpoVault = vault, mpoExtra = props };
            addIn.OnCmd(ref cmd, ref none);
            // Setup must add four pages; after the OK command, mbCancel 0 means the pages were
            // accepted.
            Assert.Equal(4, props.Pages.Length);
            cmd.meCmdType = EdmCmdType.EdmCmd_TaskSetupButton;
            addIn.OnCmd(ref cmd, ref none);
            Assert.Equal(0, cmd.mbCancel);
        }

        private EdmTaskInstance LaunchAndRun(params string[] files)
        {
            // Each file becomes command data carrying its file ID, folder ID and local path.
            EdmCmdData[] data = files.Select(name =>
            {
                IEdmFolder5 folder;
                IEdmFile5 file = vault.GetFileFromPath(Path.Combine(root, name), out folder);
                return new EdmCmdData { mlObjectID1 = file.ID, mlObjectID2 = folder.ID, mbsStrData1 = file.GetLocalPath(folder.ID) };
            }).ToArray();
            // One instance carries the whole sequence, and the same data array goes to all three
            // commands.
            EdmTaskInstance instance = new EdmTaskInstance(vault, props.TaskName);
            EdmCmd cmd = new EdmCmd { meCmdType = EdmCmdType.EdmCmd_TaskLaunch, mpoVault = vault, mpoExtra = instance };
            addIn.OnCmd(ref cmd, ref data);
            launchPages = instance.Pages;
            cmd.meCmdType = EdmCmdType.EdmCmd_TaskLaunchButton;
            addIn.OnCmd(ref cmd, ref data);
            cmd.meCmdType = EdmCmdType.EdmCmd_TaskRun;
            addIn.OnCmd(ref cmd, ref data);
            return instance;
        }

        /// <summary>The output files that the details page lists.</summary>
        private string[] Details(EdmTaskInstance instance)
        {
            EdmCmdData[] none = new EdmCmdData[0];
            EdmCmd cmd = new EdmCmd { meCmdType = EdmCmdType.EdmCmd_TaskDetails, mpoVault = vault, mpoExtra = instance };
            addIn.OnCmd(ref cmd, ref none);
            // The details page is the only page; its single DataGridView lists each output's file
            // name in the fourth column.
            DataGridView grid = ((Control)instance.Pages.Single().mpoPageImpl).Controls.OfType<DataGridView>().Single();
            return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[3].Value).ToArray();
        }

        private static int LogLines(string log, string text)
        {
            // A missing log counts as zero lines, so the count before the first run works.
            return File.Exists(log) ? File.ReadAllLines(log).Count(l => l.Contains(text)) : 0;
        }
    }
}
