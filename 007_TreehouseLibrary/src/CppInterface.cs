using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TreehouseModel;

namespace TreehouseLibrary
{
    /// <summary>
    /// The bridge between a host and the tree editor: each ICppInterface call acts on the
    /// VisualTreeViewer held here, and the delegate members are the host's per-node customisation
    /// (each is null until the host sets it, and its callers check for that).
    /// </summary>
    public class CppInterface : ICppInterface, IDisposable
    {
        public delegate void ToolbarButtonCallback(string friendlyName);

        public ToolbarButtonCallback ToolbarButtonCb;
        public Action DisplayList;
        public Action<DocumentNode> InitializeListView;
        public Func<DocumentNode, ExpanderConfiguration> GetCustomExpanderItemsForNode;
        public Func<DocumentNode, NodeAppearance> GetNodeAppearance;
        public Func<DocumentNode, NodeButtonsConfiguration> GetButtonConfigurationForNode;
        public Func<Configuration, NodeTitles> GetNodeTitles;
        public Func<DocumentNode, BitmapSource> GetNodeIconImage;
        public Func<DocumentNode, MenuConfiguration> GetMenuConfigurationForNode;
        public Func<DocumentNode, IntPtr> GetContextMenu;
        public Action<DocumentNode, System.Drawing.Point> ShowContextMenu;
        public Action<TreehouseModel.HashSet<DocumentNode>, bool, string> SetViewedNodes;
        public Action<DocumentNode, bool> NodeSelectedChanged;

        /// <summary>
        /// The viewer asks whether this thread is alive after each fit, so it is never null: a
        /// thread that never starts stands until LaunchLoadingWindow makes the real one.
        /// </summary>
        public Thread loadingPopupThread = new Thread(() => { });
        public Window loadingWindow;
        private ThinWindow thinWindow;

        public CppInterface(VisualTreeViewer viewer)
        {
            VisualTreeViewer = viewer;
        }

        public VisualTreeViewer VisualTreeViewer { get; set; }
        public NodeConfiguration NodeConfiguration { get; set; }
        public bool BlackMode { get; set; }
        public bool InRefreshTree { get; private set; }
        public bool InSelectNode { get; private set; }
        public bool DisableDrop { get; set; }
        public bool LegacyMode { get; set; }
        public bool AutoSizeNoAnimation { get; set; }
        public bool TopLevelOnly { get; set; }

        public bool EnableTopNodeButtons
        {
            get { return VisualTreeViewer.Settings.EnableTopNodeButtons; }
            set { VisualTreeViewer.Settings.EnableTopNodeButtons = value; }
        }

        public bool ShowTemplatePanel
        {
            get { return VisualTreeViewer.VisualTreeViewerTemplatePanelVisibility == Visibility.Visible; }
            set { VisualTreeViewer.VisualTreeViewerTemplatePanelVisibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ShowNavigator
        {
            get { return VisualTreeViewer.VisualTreeViewerNavigatorVisibility == Visibility.Visible; }
            set { VisualTreeViewer.VisualTreeViewerNavigatorVisibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public FrameworkElement GetVisualTree()
        {
            return VisualTreeViewer;
        }

        public void ConfigureToolbar(ToolbarConfiguration configuration)
        {
            VisualTreeViewer.Toolbar.ToolbarConfiguration = configuration;
            VisualTreeViewer.Toolbar.ShowButtons = VisualTreeViewer.Toolbar.ShowButtons;
        }

        public void ClearTree()
        {
            VisualTreeViewer.VisualTree.ClearTree(true, true);
        }

        public void StartNewDocument()
        {
            VisualTreeViewer.StartNewDocument();
        }

        public void OpenFile(string filePath)
        {
            VisualTreeViewer.OpenStructure(filePath);
        }

        public void FileExport()
        {
            VisualTreeViewer.ExportStructure();
        }

        public void FileExportToExcel(bool includeImages)
        {
            VisualTreeViewer.Settings.IncludeFileImagesWhenSavingToExcel = includeImages;
            VisualTreeViewer.ExportStructureToExcel();
        }

        public void FilePrintExtents()
        {
            VisualTreeViewer.PrintTree();
        }

        public void FilePrintDisplay()
        {
            VisualTreeViewer.PrintDisplayTree(false);
        }

        /// <summary>
        /// Renders the view for the document's printable area and previews it on one page.
        /// </summary>
        public void FilePrintPreview(PrintDocument printDocument)
        {
            if (VisualTreeViewer.VisualTree.Root == null)
                return;
            var area = printDocument.DefaultPageSettings.PrintableArea;
            VisualTreeViewer.PrintPreviewTree(new Point(area.Width, area.Height));
            string image = PrintHelper.tempPrintPreviewBMPfile;
            printDocument.PrintPage += (s, e) =>
            {
                using (var img = System.Drawing.Image.FromFile(image))
                    e.Graphics.DrawImage(img, new System.Drawing.Point(10, 10));
                e.HasMorePages = false;
            };
            using (var dialog = new CustomPrintPreviewDialog { Document = printDocument })
                dialog.ShowDialog();
        }

        public void ShowOptions()
        {
            var options = new OptionsControl { ParentWindow = VisualTreeViewer };
            options.OpenDialog();
            options.ShowDialog();
        }

        public void ShowHelp()
        {
            string helpFile = VisualTreeViewer.TreehouseHelpFile();
            try
            {
                System.Diagnostics.Process.Start(helpFile);
            }
            catch
            {
                MessageBox.Show(Application.Current.FindResource("Error opening file.").ToString() + "\n" + helpFile);
            }
        }

        /// <summary>
        /// Arms the zoom-area tool: the next drag on the view picks the area.
        /// </summary>
        public void ZoomToArea()
        {
            VisualTreeViewer.Toolbar.zoomToArea.IsChecked = true;
        }

        public void FitView()
        {
            VisualTreeViewer.FitView();
        }

        public void StayZoomed(MenuItem mi)
        {
            VisualTreeViewer.Settings.KeepNewNodesOnScreen = mi.IsChecked;
            VisualTreeViewer.Toolbar.stayZoomed.IsChecked = mi.IsChecked;
        }

        public DocumentNode ReadDocument(string fullPath)
        {
            DocumentNode root = DocumentNode.ReadDocumentNode(fullPath, VisualTreeViewer.Settings, out string rootConfigName);
            root?.SetConnectedToRoot(root);
            return root;
        }

        public bool ShowTree(DocumentNode rootNode)
        {
            if (rootNode == null)
                return false;
            VisualTreeViewer.VisualTree.SetTree(rootNode, "");
            VisualTreeViewer.FitView();
            return true;
        }

        public bool OpenTree(string filePath)
        {
            if (!File.Exists(filePath))
                return false;
            VisualTreeViewer.OpenStructure(filePath);
            return true;
        }

        public DocumentNode GetTree()
        {
            return VisualTreeViewer.VisualTree.Root?.VisualNode.Node;
        }

        public bool SaveTree(string filePath, bool saveAs)
        {
            if (VisualTreeViewer.VisualTree.Root == null)
                return false;
            if (saveAs || string.IsNullOrEmpty(filePath))
                return !VisualTreeViewer.SaveStructure(true);
            VisualTreeViewer.SaveTree(filePath);
            return true;
        }

        /// <summary>
        /// The node the host's list shows: the first selected node, else the root.
        /// </summary>
        public DocumentNode GetListNode()
        {
            foreach (VisualTreeNode vtn in VisualTreeViewer.SelectedVisualNodes)
                return vtn.Node;
            return GetTree();
        }

        public DocumentNode GetDocumentNode(string nodePath)
        {
            List<VisualTreeNode> visuals = VisualTreeViewer.GetVisuals(nodePath);
            return visuals.Count > 0 ? visuals[0].Node : null;
        }

        public void SelectAllNodes()
        {
            VisualTreeViewer.SelectAllTiles();
        }

        public void ClearSelectionOnAllNodes()
        {
            VisualTreeViewer.ClearAllSelections();
        }

        public void SelectNode(DocumentNode node)
        {
            InSelectNode = true;
            try
            {
                VisualTreeViewer.ClearAllSelections();
                foreach (VisualTreeNode vtn in VisualTreeViewer.GetVisuals(node))
                {
                    vtn.Selected = true;
                    VisualTreeViewer.AddNodeToSelection(vtn);
                }
            }
            finally
            {
                InSelectNode = false;
            }
        }

        /// <summary>
        /// Rebuilds every tile from the model (appearance, titles, buttons), then the node paths
        /// once at the end.
        /// </summary>
        public void RefreshTree()
        {
            if (VisualTreeViewer.VisualTree.Root == null)
                return;
            InRefreshTree = true;
            try
            {
                VisualTreeViewer.ResetTreeVisual();
            }
            finally
            {
                InRefreshTree = false;
            }
            VisualTreeViewer.BuildNodePaths();
        }

        public bool RefreshNodeAppearance(string nodePath)
        {
            bool found = false;
            foreach (VisualTreeNode vtn in VisualTreeViewer.GetVisuals(nodePath))
                found |= vtn.UpdateNodeAppearance();
            return found;
        }

        public bool RefreshNodeButtons(string nodePath)
        {
            bool found = false;
            foreach (VisualTreeNode vtn in VisualTreeViewer.GetVisuals(nodePath))
                found |= vtn.UpdateNodeButtons();
            return found;
        }

        public bool AddCustomExpanderValue(string nodePath, string header, string value)
        {
            DocumentNode node = GetDocumentNode(nodePath);
            if (node == null || node.CustomExpanderItems.FindIndex(kv => kv.Key == header) >= 0)
                return false;
            node.CustomExpanderItems.Add(new KeyValuePair<string, string>(header, value));
            RefreshExpanders(nodePath);
            return true;
        }

        public bool UpdateCustomExpanderValue(string nodePath, string header, string value)
        {
            DocumentNode node = GetDocumentNode(nodePath);
            int index = node?.CustomExpanderItems.FindIndex(kv => kv.Key == header) ?? -1;
            if (index < 0)
                return false;
            node.CustomExpanderItems[index] = new KeyValuePair<string, string>(header, value);
            RefreshExpanders(nodePath);
            return true;
        }

        public bool ClearCustomExpanderValues(string nodePath)
        {
            DocumentNode node = GetDocumentNode(nodePath);
            if (node == null)
                return false;
            node.CustomExpanderItems.Clear();
            RefreshExpanders(nodePath);
            return true;
        }

        public int GetCustomExpanderValuesCount(string nodePath)
        {
            return GetDocumentNode(nodePath)?.CustomExpanderItems.Count ?? 0;
        }

        public string GetCustomExpanderValue(string nodePath, string header)
        {
            DocumentNode node = GetDocumentNode(nodePath);
            int index = node?.CustomExpanderItems.FindIndex(kv => kv.Key == header) ?? -1;
            return index < 0 ? null : node.CustomExpanderItems[index].Value;
        }

        public bool RemoveCustomExpanderValue(string nodePath, string header)
        {
            DocumentNode node = GetDocumentNode(nodePath);
            if (node == null || node.CustomExpanderItems.RemoveAll(kv => kv.Key == header) == 0)
                return false;
            RefreshExpanders(nodePath);
            return true;
        }

        /// <summary>
        /// Setting Expanded refills the expander panels of each tile of the node. It is set
        /// without its storyboard, which would grow an open tile by another step.
        /// </summary>
        private void RefreshExpanders(string nodePath)
        {
            bool noAnimation = AutoSizeNoAnimation;
            AutoSizeNoAnimation = true;
            foreach (VisualTreeNode vtn in VisualTreeViewer.GetVisuals(nodePath))
                vtn.Expanded = vtn.Expanded;
            AutoSizeNoAnimation = noAnimation;
        }

        public Window LaunchThinWindow(string fullPath, double x, double y, double width, double height, IntPtr hParent)
        {
            ThinWindow window = CreateThinWindow(x, y, width, height, hParent);
            window.TreeViewer.OpenStructure(fullPath);
            return window;
        }

        public Window LaunchThinWindow(DocumentNode rootNode, double x, double y, double width, double height, IntPtr ownerWnd)
        {
            ThinWindow window = CreateThinWindow(x, y, width, height, ownerWnd);
            ShowTree(rootNode);
            return window;
        }

        /// <summary>
        /// The thin window takes this interface over: while it is open, the interface drives the
        /// thin window's viewer, and the first viewer again once it closes.
        /// </summary>
        private ThinWindow CreateThinWindow(double x, double y, double width, double height, IntPtr owner)
        {
            CloseThinWindow();
            VisualTreeViewer hostViewer = VisualTreeViewer;
            ThinWindow window = new ThinWindow(this) { Left = x, Top = y, Width = width, Height = height };
            window.Closed += (s, e) =>
            {
                if (thinWindow == window)
                    thinWindow = null;
                VisualTreeViewer = hostViewer;
            };
            new WindowInteropHelper(window).Owner = owner;
            thinWindow = window;
            window.Show();
            return window;
        }

        public bool MoveThinWindow(double x, double y, double width, double height)
        {
            if (thinWindow == null)
                return false;
            thinWindow.Left = x;
            thinWindow.Top = y;
            thinWindow.Width = width;
            thinWindow.Height = height;
            return true;
        }

        public bool MinimizeThinWindow()
        {
            if (thinWindow == null)
                return false;
            thinWindow.WindowState = WindowState.Minimized;
            return true;
        }

        public bool RestoreThinWindow()
        {
            if (thinWindow == null)
                return false;
            thinWindow.WindowState = WindowState.Normal;
            return true;
        }

        public void CloseThinWindow()
        {
            thinWindow?.Close();
        }

        /// <summary>
        /// Shows the loading window on a thread of its own, so it stays live while the host's
        /// thread reads the tree; the viewer closes it through loadingPopupThread's dispatcher.
        /// </summary>
        public void LaunchLoadingWindow(double x, double y, double width, double height)
        {
            var ready = new ManualResetEvent(false);
            loadingPopupThread = new Thread(() =>
            {
                loadingWindow = new LoadingWindow
                {
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    SizeToContent = SizeToContent.Manual,
                    Left = x, Top = y, Width = width, Height = height
                };
                loadingWindow.Closed += (s, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                loadingWindow.Show();
                ready.Set();
                Dispatcher.Run();
            });
            loadingPopupThread.SetApartmentState(ApartmentState.STA);
            loadingPopupThread.IsBackground = true;
            loadingPopupThread.Start();
            ready.WaitOne();
        }

        public void SetTreeHouseLang(string langCode)
        {
            VisualTreeViewer.LanguageCode = langCode;
            VisualTreeViewer.InitLang();
        }

        public void Dispose()
        {
            CloseThinWindow();
            if (loadingPopupThread != null && loadingPopupThread.IsAlive)
                Dispatcher.FromThread(loadingPopupThread)?.Invoke(new Action(loadingWindow.Close));
            VisualTreeViewer.CloseAllWindows();
        }
    }
}
