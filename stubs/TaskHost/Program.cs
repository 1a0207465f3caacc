// Stand-in for the vault's task host: does the host's part for the task add-in and no more. It loads
// the add-in from its folder, asks for its info, sends the task setup (the pages shown in a window
// with --show, else filled from the name=value pairs of the command line) and the setup's OK; then,
// as the user picking the task's menu command on the files named (vault-relative or full paths), it
// launches the task, runs it and shows the details page (its list is printed). The vault is the
// stand-in's plain vault over the folder named first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EPDM.Interop.epdm;

namespace TaskHost
{
    internal static class Program
    {
        private const string TaskName = "Convert to PDF";

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: TaskHost <vault folder> [--show] [name=value ...] <file> ...");
                return 2;
            }
            string root = Path.GetFullPath(args[0]);
            bool show = args.Contains("--show");
            Environment.SetEnvironmentVariable(EdmVault5.RootVariable, root);
            EdmVault5 vault = new EdmVault5();
            vault.LoginAuto(Path.GetFileName(root.TrimEnd(Path.DirectorySeparatorChar)), 0);

            string addInPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SWPDFTaskAddIn.Task.Office2PDF.dll");
            Type addInType = Assembly.LoadFrom(addInPath).GetTypes().First(t => typeof(IEdmAddIn5).IsAssignableFrom(t) && !t.IsAbstract);
            IEdmAddIn5 addIn = (IEdmAddIn5)Activator.CreateInstance(addInType);
            EdmAddInInfo info = new EdmAddInInfo();
            EdmCmdMgr cmdMgr = new EdmCmdMgr();
            addIn.GetAddInInfo(ref info, vault, cmdMgr);
            Console.WriteLine("Add-in: {0} ({1}), hooks: {2}", info.mbsAddInName, info.mbsDescription, string.Join(", ", cmdMgr.Hooks));

            EdmTaskProperties props = new EdmTaskProperties(vault, TaskName);
            foreach (string pair in args.Skip(1).Where(a => a.Contains("=")))
            {
                string name = pair.Substring(0, pair.IndexOf('=')), value = pair.Substring(pair.IndexOf('=') + 1);
                bool flag;
                props.SetValEx(name, bool.TryParse(value, out flag) ? (object)flag : value);
            }
            EdmCmdData[] none = new EdmCmdData[0];
            EdmCmd cmd = Command(EdmCmdType.EdmCmd_TaskSetup, vault, props);
            addIn.OnCmd(ref cmd, ref none);
            if (!ShowPages("Task setup", props.Pages, show))
                return 1;
            cmd = Command(EdmCmdType.EdmCmd_TaskSetupButton, vault, props);
            addIn.OnCmd(ref cmd, ref none);
            if (cmd.mbCancel != 0)
            {
                Console.Error.WriteLine("The setup refused its values.");
                return 1;
            }
            // The user launches the task by picking its menu command on the selected files.
            if (props.MenuCmds.Length == 0)
            {
                Console.Error.WriteLine("The setup gave the task no menu command to launch it with.");
                return 1;
            }
            // Only the first menu command that the setup gave is used, as if the user had picked
            // it; in the vault, each of the task's menu commands is offered and the user picks
            // one.
            EdmTaskMenuCmd menu = props.MenuCmds[0];

            List<EdmCmdData> files = new List<EdmCmdData>();
            foreach (string name in args.Skip(1).Where(a => a != "--show" && !a.Contains("=")))
            {
                IEdmFolder5 folder;
                IEdmFile5 file = vault.GetFileFromPath(Path.Combine(root, name), out folder);
                if (file == null)
                {
                    Console.Error.WriteLine("Not a file of the vault: " + name);
                    return 1;
                }
                files.Add(new EdmCmdData { mlObjectID1 = file.ID, mlObjectID2 = folder.ID, mbsStrData1 = file.GetLocalPath(folder.ID), mlLongData1 = (int)EdmObjectType.EdmObject_File });
            }
            EdmCmdData[] data = files.ToArray();
            EdmTaskInstance instance = new EdmTaskInstance(vault, TaskName);
            Console.WriteLine("Menu command {0} \"{1}\" ({2}) picked on {3} files", menu.mlCmdID, menu.mbsMenuString, menu.mbsStatusBarHelp, data.Length);
            cmd = Command(EdmCmdType.EdmCmd_TaskLaunch, vault, instance);
            cmd.mlCmdID = menu.mlCmdID;
            addIn.OnCmd(ref cmd, ref data);
            if (instance.Pages.Length > 0)
            {
                if (!ShowPages("Task launch", instance.Pages, show))
                    return 1;
                cmd = Command(EdmCmdType.EdmCmd_TaskLaunchButton, vault, instance);
                addIn.OnCmd(ref cmd, ref data);
            }

            // The run follows the launch at once, in this same process; in the vault, a launched
            // task is queued and run later by a task host.
            instance.SetStatus(EdmTaskStatus.EdmTaskStat_Running);
            cmd = Command(EdmCmdType.EdmCmd_TaskRun, vault, instance);
            addIn.OnCmd(ref cmd, ref data);
            Console.WriteLine("Run: {0} ({1} of {2}) {3}", instance.Status, instance.ProgressPos, instance.ProgressMax, instance.StatusMessage);

            cmd = Command(EdmCmdType.EdmCmd_TaskDetails, vault, instance);
            addIn.OnCmd(ref cmd, ref none);
            foreach (DataGridView grid in instance.Pages.Select(p => p.mpoPageImpl).OfType<Control>().SelectMany(c => c.Controls.OfType<DataGridView>()))
                foreach (DataGridViewRow row in grid.Rows)
                    Console.WriteLine("Details: " + string.Join(" | ", row.Cells.Cast<DataGridViewCell>().Select(c => c.Value)));
            ShowPages("Task details", instance.Pages, show);
            return instance.Status == EdmTaskStatus.EdmTaskStat_DoneOK ? 0 : 1;
        }

        private static EdmCmd Command(EdmCmdType type, EdmVault5 vault, object extra)
        {
            return new EdmCmd { meCmdType = type, mpoVault = vault, mpoExtra = extra };
        }

        /// <summary>Shows the pages in a window with tabs when asked to; false when its Cancel is pressed.</summary>
        private static bool ShowPages(string title, EdmTaskSetupPage[] pages, bool show)
        {
            if (!show || pages.Length == 0)
                return true;
            using (Form form = new Form { Text = title, Width = 640, Height = 720 })
            {
                TabControl tabs = new TabControl { Dock = DockStyle.Fill };
                foreach (EdmTaskSetupPage page in pages)
                {
                    TabPage tab = new TabPage(page.mbsPageName) { AutoScroll = true };
                    tab.Controls.Add((Control)page.mpoPageImpl);
                    tabs.TabPages.Add(tab);
                }
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
                buttons.Controls.Add(ok);
                form.Controls.Add(tabs);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                return form.ShowDialog() == DialogResult.OK;
            }
        }
    }
}
