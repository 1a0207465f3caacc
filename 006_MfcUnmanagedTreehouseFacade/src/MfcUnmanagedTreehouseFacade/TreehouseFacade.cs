using System;
using System.Windows.Documents;
using System.Windows.Interop;

using TreehouseLibrary;

namespace MfcUnmanagedTreehouseFacade
{
    /// <summary>
    /// The entry that the host window calls, on its UI (STA) thread: it shows the tree editor as
    /// a child window of the owner window and hands back the interface that drives it.
    /// </summary>
    public static class TreehouseFacade
    {
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_CLIPCHILDREN = 0x02000000;

        /// <summary>
        /// Creates, for the owner window, its ManagedLocals, the VisualTreeViewer with its
        /// CppInterface, the CallbackHandlers wired into the CppInterface, and the HwndSource that
        /// holds the view (under an AdornerDecorator). A second call for the same window returns the
        /// interface it has.
        /// </summary>
        public static unsafe ICppInterface CreateTreehouse(IntPtr ownerWindow, int width, int height)
        {
            int key = ownerWindow.ToInt32();
            ManagedLocals.AddManagedLocals(key, new ManagedLocals());
            ManagedLocals locals = ManagedLocals.GetManagedLocals(key);
            if (locals.CppBridge != null)
                return locals.CppBridge;

            VisualTreeViewer viewer = new VisualTreeViewer();
            viewer.InitializeTreehouseWindowPre();
            // The template picker is filled from the settings' template folders; Post reads it.
            viewer.UpdateTemplateList();
            CppInterface bridge = viewer.ClientInterface;
            CallbackHandlers handlers = new CallbackHandlers();
            handlers.SetHostWindow(ownerWindow.ToPointer());

            bridge.ToolbarButtonCb = handlers.CustomToolbarButtonClicked;
            bridge.InitializeListView = handlers.InitializeListView;
            bridge.GetCustomExpanderItemsForNode = handlers.GetCustomExpanderItemsForNode;
            bridge.GetNodeAppearance = handlers.GetNodeAppearance;
            bridge.GetButtonConfigurationForNode = handlers.GetButtonConfigurationForNode;
            bridge.GetNodeTitles = handlers.GetNodeTitles;
            bridge.GetNodeIconImage = handlers.GetNodeIconImage;
            bridge.GetMenuConfigurationForNode = handlers.GetMenuConfigurationForNode;
            bridge.ShowContextMenu = handlers.ShowContextMenu;

            locals.CppBridge = bridge;
            locals.callbackHandlers = handlers;
            HwndSourceParameters parameters = new HwndSourceParameters("Treehouse", width, height)
            {
                ParentWindow = ownerWindow,
                WindowStyle = WS_CHILD | WS_VISIBLE | WS_CLIPCHILDREN
            };
            // The viewer's drags show their image in the adorner layer of the decorator above it.
            locals.gHwndSource = new HwndSource(parameters) { RootVisual = new AdornerDecorator { Child = viewer } };
            viewer.InitializeTreehouseWindowPost();
            return bridge;
        }

        /// <summary>Tears down what CreateTreehouse made for the owner window.</summary>
        public static void DestroyTreehouse(IntPtr ownerWindow)
        {
            int key = ownerWindow.ToInt32();
            ManagedLocals locals = ManagedLocals.GetManagedLocals(key);
            if (locals == null)
                return;
            ManagedLocals.RemoveManagedLocals(key);
            if (locals.gHwndSource != null)
            {
                locals.gHwndSource.RootVisual = null;
                locals.gHwndSource.Dispose();
                locals.gHwndSource = null;
            }
            if (locals.callbackHandlers != null)
            {
                locals.callbackHandlers.Dispose();
                locals.callbackHandlers = null;
            }
            locals.Dispose();
        }
    }
}
