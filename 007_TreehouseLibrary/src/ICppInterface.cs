/*
 * Defines the operations a host drives the library through. These cover file, export, print, zoom
 * and help commands, loading, saving and showing a DocumentNode tree, selecting nodes, refreshing
 * one node by its path, and managing per-node custom expander values keyed by header. The
 * interface also covers launching and controlling a separate thin window and a loading window, and
 * setting the language.
 */
using System;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;

namespace TreehouseLibrary
{
    public interface ICppInterface
    {
        FrameworkElement GetVisualTree();
        void ConfigureToolbar(ToolbarConfiguration configuration);
        void ClearTree();
        void StartNewDocument();
        void OpenFile(string filePath);
        void FileExport();
        void FileExportToExcel(bool includeImages);
        void FilePrintExtents();
        void FilePrintDisplay();
        /// <summary>
        /// Print preview takes a System.Drawing.Printing document rather than a WPF type.
        /// </summary>
        void FilePrintPreview(PrintDocument printDocument);
        void ShowOptions();
        void ShowHelp();
        void ZoomToArea();
        void FitView();
        /// <summary>
        /// The caller passes in the WPF MenuItem itself.
        /// </summary>
        void StayZoomed(MenuItem mi);
        TreehouseModel.DocumentNode ReadDocument(string fullPath);
        bool ShowTree(TreehouseModel.DocumentNode rootNode);
        bool OpenTree(string filePath);
        TreehouseModel.DocumentNode GetTree();
        bool SaveTree(string filePath, bool saveAs);
        TreehouseModel.DocumentNode GetListNode();
        TreehouseModel.DocumentNode GetDocumentNode(string nodePath);
        void SelectAllNodes();
        void ClearSelectionOnAllNodes();
        void SelectNode(TreehouseModel.DocumentNode node);
        void RefreshTree();
        bool RefreshNodeAppearance(string nodePath);
        bool RefreshNodeButtons(string nodePath);
        /// <summary>
        /// Custom expander values are addressed by node path and then by header string.
        /// </summary>
        bool AddCustomExpanderValue(string nodePath, string header, string value);
        bool UpdateCustomExpanderValue(string nodePath, string header, string value);
        bool ClearCustomExpanderValues(string nodePath);
        int GetCustomExpanderValuesCount(string nodePath);
        string GetCustomExpanderValue(string nodePath, string header);
        bool RemoveCustomExpanderValue(string nodePath, string header);
        /// <summary>
        /// One overload starts from a file path and the other from an existing root node. The final
        /// IntPtr parameter is named for a parent or owner window.
        /// </summary>
        Window LaunchThinWindow(string fullPath, double x, double y, double width, double height, IntPtr hParent);
        Window LaunchThinWindow(TreehouseModel.DocumentNode rootNode, double x, double y, double width, double height, IntPtr ownerWnd);
        /// <summary>
        /// These take no window argument, so they act on a thin window kept by the implementation.
        /// </summary>
        bool MoveThinWindow(double x, double y, double width, double height);
        bool MinimizeThinWindow();
        bool RestoreThinWindow();
        void CloseThinWindow();
        void LaunchLoadingWindow(double x, double y, double width, double height);
        void SetTreeHouseLang(string langCode);
    }
}
