// Example of the native host window of the tree editor (the host's part and no more): a window
// whose handle goes to the facade's entry, so that the tree editor shows in it as a child window.
// It hands the editor its toolbar: the toolbar's own buttons and one Custom button. Given a
// path, it opens that saved tree. The requests that the editor passes to its host
// (WM_COPYDATA from CallbackHandlers) show in the title. It needs Windows: WPF does not run here.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MfcUnmanagedTreehouseFacade;
using TreehouseLibrary;

namespace TreeHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new HostWindow(args.Length > 0 ? args[0] : null));
        }
    }

    internal class HostWindow : Form
    {
        private const int WM_COPYDATA = 0x004A;
        private const uint GW_CHILD = 5;

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        // The toolbar's own buttons, by their names in Toolbar.xaml, in the order they show.
        private static readonly string[] ToolbarButtonNames =
        {
            "zoomToArea", "fitAll", "stayZoomed", "ExportToMultipleFolders", "New", "open", "save", "saveAs",
            "export", "exportToExcel", "UseGroupingToggleButton", "UseDrawersToggleButton", "ShowNodeButtonsButton",
            "ShowFileImagesToggleButton", "ShowFileIconsToggleButton", "BlackModeToggleButton", "printButton",
            "nodeStyleButton", "viewOptionsButton", "settings", "help"
        };

        private readonly string treePath;
        private ICppInterface tree;

        public HostWindow(string treePath)
        {
            this.treePath = treePath;
            Text = "Tree host";
            Width = 1200;
            Height = 800;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            tree = TreehouseFacade.CreateTreehouse(Handle, ClientSize.Width, ClientSize.Height);
            List<ToolbarButton> buttons = new List<ToolbarButton>();
            foreach (string name in ToolbarButtonNames)
                buttons.Add(new ToolbarButton { Name = name, Enabled = true });
            // Its clicks reach this window as the request with dwData 5, naming "Host command".
            buttons.Add(new ToolbarButton { Name = "Custom", FriendlyName = "Host command", Enabled = true });
            tree.ConfigureToolbar(new ToolbarConfiguration { Enabled = true, ToolbarButtons = buttons });
            if (treePath != null)
                tree.OpenTree(treePath);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            IntPtr child = IsHandleCreated ? GetWindow(Handle, GW_CHILD) : IntPtr.Zero;
            if (child != IntPtr.Zero)
                MoveWindow(child, 0, 0, ClientSize.Width, ClientSize.Height, true);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            TreehouseFacade.DestroyTreehouse(Handle);
            base.OnHandleDestroyed(e);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_COPYDATA)
            {
                COPYDATASTRUCT data = (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));
                Text = "Tree host - request " + data.dwData + ": " + Marshal.PtrToStringUni(data.lpData);
                m.Result = new IntPtr(1);
                return;
            }
            base.WndProc(ref m);
        }
    }
}
