using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using TreehouseModel;

/// <summary>
/// The requests that the tree editor hands to the host: each goes to the host window kept by
/// SetHostWindow as a WM_COPYDATA message, whose dwData names the request and whose data is its
/// text (UTF-16, zero-terminated).
/// </summary>
internal partial class CallbackHandlers
{
    public const int HostRequestNodeButton = 1;
    public const int HostRequestCheckin = 2;
    public const int HostRequestCheckout = 3;
    public const int HostRequestContextMenu = 4;
    public const int HostRequestToolbarButton = 5;
    public const int HostRequestMenuItem = 6;

    private const int WM_COPYDATA = 0x004A;

    [StructLayout(LayoutKind.Sequential)]
    private struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

    /// <summary>A custom node button: the node's name and the button's id, split by a tab.</summary>
    public void CustomNodeButtonClicked(string nodeName, int buttonId)
    {
        SendToHost(HostRequestNodeButton, nodeName + "\t" + buttonId);
    }

    /// <summary>The menu item's name, which the tree editor makes from the node's path.</summary>
    public void CheckinCallback(object sender, RoutedEventArgs e)
    {
        SendToHost(HostRequestCheckin, (sender as FrameworkElement)?.Name ?? "");
    }

    public void CheckoutCallback(object sender, RoutedEventArgs e)
    {
        SendToHost(HostRequestCheckout, (sender as FrameworkElement)?.Name ?? "");
    }

    /// <summary>A menu item from the settings: its header, a tab, the menu item's name.</summary>
    public void CustomMenuItemCallback(object sender, RoutedEventArgs e)
    {
        SendToHost(HostRequestMenuItem, (sender as MenuItem)?.Header + "\t" + (sender as FrameworkElement)?.Name);
    }

    /// <summary>The node's menu, which the host shows: the node's name and the screen point (x,y), split by a tab.</summary>
    public void ShowContextMenu(DocumentNode node, System.Drawing.Point screenPoint)
    {
        SendToHost(HostRequestContextMenu, node.Name + "\t" + screenPoint.X + "," + screenPoint.Y);
    }

    private unsafe void SendToHost(int request, string text)
    {
        if (hHostWnd != null)
        {
            fixed (char* data = text)
            {
                COPYDATASTRUCT cds = new COPYDATASTRUCT
                {
                    dwData = new IntPtr(request),
                    cbData = (text.Length + 1) * sizeof(char),
                    lpData = new IntPtr(data)
                };
                SendMessage(new IntPtr(hHostWnd), WM_COPYDATA, IntPtr.Zero, ref cds);
            }
        }
        GC.KeepAlive(this);
    }
}
