/*
 * Builds and shows the Windows shell context menu for files through COM. GetContextMenu binds the
 * desktop folder to the first file's directory, turns each file name into an item ID list, asks
 * that folder for an IContextMenu and lets it fill a new popup menu. ShowContextMenu tracks that
 * menu and invokes the chosen command. A hidden native window owns the menus and calls, while the
 * menu, the COM object and every ID list stay in fields until Dispose frees them and clears the
 * shared instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TreehouseLibrary
{
    /// <summary>
    /// The shell's own context menu for files (open, send to, properties, ...). GetContextMenu
    /// builds the menu from the files' shell folder; ShowContextMenu shows a menu at a screen
    /// point and runs the chosen shell command. One instance at a time: Dispose frees the menu
    /// and the next Instance starts afresh.
    /// </summary>
    public class ShellContextMenu : NativeWindow, IDisposable
    {
        private static ShellContextMenu instance;
        private IContextMenu contextMenu;
        private IntPtr menu = IntPtr.Zero;
        /// <summary>
        /// Every ID list from Parse, including the folder's own, so that Dispose can free them with
        /// FreeCoTaskMem.
        /// </summary>
        private readonly List<IntPtr> pidls = new List<IntPtr>();

        /// <summary>
        /// Command ids start at 1 because TrackPopupMenuEx with TPM_RETURNCMD returns 0 when
        /// nothing is chosen.
        /// </summary>
        private const int CmdFirst = 1, CmdLast = 0x7FFF;
        private const uint CMF_NORMAL = 0, CMF_EXPLORE = 4, TPM_RETURNCMD = 0x100;

        public static ShellContextMenu Instance
        {
            get { return instance ?? (instance = new ShellContextMenu()); }
        }

        private ShellContextMenu()
        {
            // An empty CreateParams gives an invisible window whose handle owns the popup menu and
            // the shell calls.
            CreateHandle(new CreateParams());
        }

        public IntPtr GetContextMenu(FileInfo[] files)
        {
            if (files == null || files.Length == 0 || files[0] == null)
                throw new ShellContextMenuException("No file given");
            IShellFolder desktop;
            SHGetDesktopFolder(out desktop);
            // Only the first file's directory is bound, and every name is parsed relative to it.
            IShellFolder parent = BindToFolder(desktop, files[0].DirectoryName);
            var children = new IntPtr[files.Length];
            for (int i = 0; i < files.Length; i++)
                children[i] = Parse(parent, files[i].Name);
            // The same IID as the IContextMenu declaration below, requesting that interface from
            // GetUIObjectOf.
            Guid iidContextMenu = new Guid("000214e4-0000-0000-c000-000000000046");
            IntPtr unknown;
            if (parent.GetUIObjectOf(Handle, (uint)children.Length, children, ref iidContextMenu, IntPtr.Zero, out unknown) != 0)
                throw new ShellContextMenuException("The shell gives no menu for " + files[0].FullName);
            contextMenu = (IContextMenu)Marshal.GetTypedObjectForIUnknown(unknown, typeof(IContextMenu));
            // The typed wrapper holds its own reference, so the raw pointer's reference is
            // released here.
            Marshal.Release(unknown);
            menu = CreatePopupMenu();
            // The shell fills the popup with commands whose ids lie between CmdFirst and CmdLast.
            contextMenu.QueryContextMenu(menu, 0, CmdFirst, CmdLast, CMF_NORMAL | CMF_EXPLORE);
            return menu;
        }

        public void ShowContextMenu(System.Drawing.Point screenPoint, IntPtr hMenu)
        {
            if (hMenu == IntPtr.Zero)
                return;
            uint command = TrackPopupMenuEx(hMenu, TPM_RETURNCMD, screenPoint.X, screenPoint.Y, Handle, IntPtr.Zero);
            // Only a menu built by this instance is invoked; another handle, or a dismissed menu
            // returning 0, is only tracked and then dropped.
            if (command >= CmdFirst && contextMenu != null && hMenu == menu)
            {
                // The verb is passed as an integer, the chosen id's offset from CmdFirst as
                // QueryContextMenu assigned them, and nShow 1 asks for a normal window. Example:
                // command 5 becomes verb 4.
                var info = new CMINVOKECOMMANDINFO
                {
                    cbSize = Marshal.SizeOf(typeof(CMINVOKECOMMANDINFO)),
                    hwnd = Handle,
                    lpVerb = (IntPtr)(command - CmdFirst),
                    nShow = 1
                };
                contextMenu.InvokeCommand(ref info);
            }
        }

        public void Dispose()
        {
            // Frees the menu, the COM object and the ID lists in turn, then the window. Clearing
            // instance only when it is this object lets Instance build a new one next time.
            if (menu != IntPtr.Zero)
                DestroyMenu(menu);
            menu = IntPtr.Zero;
            if (contextMenu != null)
                Marshal.ReleaseComObject(contextMenu);
            contextMenu = null;
            foreach (IntPtr pidl in pidls)
                Marshal.FreeCoTaskMem(pidl);
            pidls.Clear();
            DestroyHandle();
            if (instance == this)
                instance = null;
        }

        private IShellFolder BindToFolder(IShellFolder desktop, string folder)
        {
            IntPtr pidl = Parse(desktop, folder);
            Guid iidShellFolder = new Guid("000214e6-0000-0000-c000-000000000046");
            IntPtr unknown;
            if (desktop.BindToObject(pidl, IntPtr.Zero, ref iidShellFolder, out unknown) != 0)
                throw new ShellContextMenuException("Cannot open folder " + folder);
            var result = (IShellFolder)Marshal.GetTypedObjectForIUnknown(unknown, typeof(IShellFolder));
            Marshal.Release(unknown);
            return result;
        }

        private IntPtr Parse(IShellFolder folder, string name)
        {
            // Attributes start at 0 so that none are requested; a nonzero HRESULT becomes a
            // ShellContextMenuException.
            uint eaten, attributes = 0;
            IntPtr pidl;
            if (folder.ParseDisplayName(Handle, IntPtr.Zero, name, out eaten, out pidl, ref attributes) != 0)
                throw new ShellContextMenuException("The shell does not know " + name);
            pidls.Add(pidl);
            return pidl;
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetDesktopFolder(out IShellFolder ppshf);
        [DllImport("user32.dll")]
        private static extern IntPtr CreatePopupMenu();
        [DllImport("user32.dll")]
        private static extern bool DestroyMenu(IntPtr hMenu);
        [DllImport("user32.dll")]
        private static extern uint TrackPopupMenuEx(IntPtr hmenu, uint flags, int x, int y, IntPtr hwnd, IntPtr lptpm);

        /// <summary>
        /// The sequential layout mirrors the native CMINVOKECOMMANDINFO, and cbSize is set from its
        /// marshalled size so the shell can tell which fields are present.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CMINVOKECOMMANDINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            public IntPtr lpVerb;
            public IntPtr lpParameters;
            public IntPtr lpDirectory;
            public int nShow;
            public uint dwHotKey;
            public IntPtr hIcon;
        }

        /// <summary>
        /// Methods are called by vtable slot, so they keep the native order; only the leading slots
        /// up to GetUIObjectOf are declared.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214e6-0000-0000-c000-000000000046")]
        private interface IShellFolder
        {
            [PreserveSig] int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, out uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes);
            [PreserveSig] int EnumObjects(IntPtr hwnd, int grfFlags, out IntPtr ppenumIDList);
            [PreserveSig] int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
            [PreserveSig] int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
            [PreserveSig] int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
            [PreserveSig] int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);
            [PreserveSig] int GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref uint rgfInOut);
            [PreserveSig] int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);
        }

        /// <summary>
        /// Likewise, only the first two slots, QueryContextMenu and InvokeCommand, are declared, in
        /// native order.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214e4-0000-0000-c000-000000000046")]
        private interface IContextMenu
        {
            [PreserveSig] int QueryContextMenu(IntPtr hmenu, uint iMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
            [PreserveSig] int InvokeCommand(ref CMINVOKECOMMANDINFO pici);
        }
    }
}
