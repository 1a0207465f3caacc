/*
 * Shows the tree as a grid with one TreeViewNodeItem per component, each holding its file name,
 * quantity, destination folder and custom property values. The constructor first gathers every
 * custom property name in the tree, then builds the rows so that each row's value array lines up
 * with the generated columns. Edits stay in the rows until Export_Click copies them into the
 * DocumentNode objects and starts the viewer's export. currentSelectedNode is static, so it is
 * shared by every instance and also set by CanAddSaveAsNewAndRemoveOption.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using TreehouseModel;

namespace TreehouseLibrary
{
    /// <summary>
    /// The tree as a list with a destination folder per document: each new or save-as-new
    /// document gets its own folder (typed into its cell or set for the selected row), file names
    /// and quantities can be changed, and Export writes them into the model and runs the
    /// viewer's export. Custom property columns can be hidden through HideGridViewColumns.
    /// </summary>
    public partial class ExportToMultipleFolders : Window
    {
        /// <summary>
        /// The document of the row last selected or double-clicked.
        /// </summary>
        public static DocumentNode currentSelectedNode;

        private readonly VisualTreeViewer parentWindow;
        private readonly ObservableCollection<TreeViewNodeItem> items = new ObservableCollection<TreeViewNodeItem>();
        private readonly List<string> customColumnNames = new List<string>();
        /// <summary>
        /// Column objects by property name, kept so that a column hidden through the columns dialog
        /// can be added back.
        /// </summary>
        private readonly Dictionary<string, GridViewColumn> customColumns = new Dictionary<string, GridViewColumn>();
        /// <summary>
        /// The last chosen visibility per column name, passed back into HideGridViewColumns the
        /// next time it opens.
        /// </summary>
        private readonly Dictionary<string, bool> columnsStatus = new Dictionary<string, bool>();

        public ExportToMultipleFolders(VisualTreeViewer parentWindow)
        {
            InitializeComponent();
            this.parentWindow = parentWindow;
            Owner = Window.GetWindow(parentWindow);

            Configuration rootConfig = parentWindow.VisualTree.RootConfiguration;
            // Must run before MakeItem, which maps customColumnNames into each row's
            // CustomProperties; column i binds to index i of that array.
            CollectPropertyNames(rootConfig.Document, new System.Collections.Generic.HashSet<DocumentNode>());
            TreeViewNodeItem root = MakeItem(rootConfig, null, null);
            AddChildren(root, rootConfig);
            items.Add(root);

            for (int i = 0; i < customColumnNames.Count; i++)
            {
                var column = new GridViewColumn { Header = customColumnNames[i], Width = 100, DisplayMemberBinding = new Binding("CustomProperties[" + i + "]") };
                customColumns[customColumnNames[i]] = column;
                NodeTree.Columns.Add(column);
            }
            NodeTree.ItemsSource = items;
            NodeTree.SelectedItemChanged += (s, e) =>
            {
                if (e.NewValue is TreeViewNodeItem item)
                    currentSelectedNode = item.Node;
            };
        }

        /// <summary>
        /// Sets result to true when the row's document may be saved as new, as VisualTreeNode
        /// decides for a tile: an existing root, a child whose parent is new or can give up all of
        /// its instances, or a new, save-as-new or template-less document. It never sets false.
        /// The row's document becomes currentSelectedNode.
        /// </summary>
        public static void CanAddSaveAsNewAndRemoveOption(TreeViewNodeItem item, ref bool result)
        {
            DocumentNode node = item.Node;
            currentSelectedNode = node;
            ChildComponent component = item.CorrespondingChildComponent;
            if (node.IsRoot && node.IsExistingDocument)
            {
                result = true;
            }
            else if (node.HasParents && component != null)
            {
                // Rows with a parent and a component are decided by this branch alone. When it
                // fails, the new or template-less test below is skipped and result keeps the
                // caller's value. Example: an existing parent holding 4 instances, of which only 3
                // can be removed, leaves result as it was.
                Configuration parent = component.Parent;
                if (parent != null && (!parent.Document.IsExistingDocument ||
                    parent.Document.GetNumberOfChildInstancesThatCanBeRemovedForConfiguration(parent.Name, component.Configuration) == component.TotalInstanceCount))
                    result = true;
            }
            else if (node.IsSaveAsNewDoc || !node.IsExistingDocument || node.Template == null)
            {
                result = true;
            }
        }

        private void CollectPropertyNames(DocumentNode node, System.Collections.Generic.HashSet<DocumentNode> seen)
        {
            // The seen set makes sure a document reached through several parents is scanned once;
            // names keep first-seen order, which becomes the column order.
            if (!seen.Add(node))
                return;
            foreach (CustomProperty property in node.CustomProperties)
                if (!customColumnNames.Contains(property.PropertyName))
                    customColumnNames.Add(property.PropertyName);
            foreach (DocumentNode child in node.ConfigurationChildren())
                CollectPropertyNames(child, seen);
        }

        private TreeViewNodeItem MakeItem(Configuration config, ChildComponent component, DocumentNode parent)
        {
            DocumentNode node = config.Document;
            // New and save-as-new documents get an editable folder starting at SaveAsNewPath;
            // existing ones show their current directory, read-only.
            bool newFile = !node.IsExistingDocument || node.IsSaveAsNewDoc;
            // The root row has no component, so its quantity shows 1 and is locked (grayed below).
            // CustomProperties holds one string per collected name, empty where the node lacks
            // that property: with the names Material and Mass, a node having only Mass gets an
            // empty first entry and its Mass string second.
            var item = new TreeViewNodeItem
            {
                Node = node,
                NodeName = node.Filename,
                ParentNode = parent,
                ActiveConfiguration = config.Name,
                DocumentType = node.DocumentType,
                CorrespondingChildComponent = component,
                quantity = component?.TotalInstanceCount ?? 1,
                CanEditQuantity = component != null,
                DestinationFolderPath = newFile ? node.SaveAsNewPath : Path.GetDirectoryName(node.ExistingFullPath),
                CanEditFolderPath = newFile,
                IsShowActiveConfig = Visibility.Visible,
                CustomProperties = customColumnNames.Select(name => node.CustomProperties.Cast<CustomProperty>().FirstOrDefault(p => p.PropertyName == name)?.StringValue ?? "").ToArray()
            };
            if (!item.CanEditQuantity)
                item.QuantityForegroundColor = Brushes.Gray;
            return item;
        }

        private void AddChildren(TreeViewNodeItem item, Configuration config)
        {
            foreach (ChildComponent component in config.ChildComponents())
            {
                // Components without a configuration get no row; each child's subtree is built
                // before the child is attached.
                if (component.Configuration == null)
                    continue;
                TreeViewNodeItem child = MakeItem(component.Configuration, component, config.Document);
                AddChildren(child, component.Configuration);
                item.SubItems.Add(child);
            }
        }

        /// <summary>
        /// Pre-order walk in which every row comes before its descendants and each row is visited
        /// once.
        /// </summary>
        private IEnumerable<TreeViewNodeItem> AllItems(IEnumerable<TreeViewNodeItem> list)
        {
            foreach (TreeViewNodeItem item in list)
            {
                yield return item;
                foreach (TreeViewNodeItem sub in AllItems(item.SubItems))
                    yield return sub;
            }
        }

        private void SetFolder_Click(object sender, RoutedEventArgs e)
        {
            var item = NodeTree.SelectedItem as TreeViewNodeItem;
            if (item == null || !item.CanEditFolderPath)
                return;
            var dialog = new FolderSelectDialog { Description = "Select destination folder for export.", InitialDirectory = item.DestinationFolderPath ?? "" };
            if (!dialog.ShowDialog(new System.Windows.Interop.WindowInteropHelper(this).Handle))
                return;
            item.DestinationFolderPath = dialog.SelectedPath;
            // The folder is also written into the row's editable box when it exists, so the
            // visible cell matches DestinationFolderPath.
            if (item.EditableDestinationFolderPath != null)
                item.EditableDestinationFolderPath.Text = dialog.SelectedPath;
        }

        private void Columns_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new HideGridViewColumns(customColumnNames, new List<string>(), columnsStatus) { Owner = this };
            if (dialog.ShowDialog() != true)
                return;
            foreach (var child in dialog.StackPanel.Children)
            {
                var box = child as CheckBox;
                string name = box?.Content as string;
                // Check boxes whose caption is not one of this window's custom columns are
                // ignored.
                if (name == null || !customColumns.ContainsKey(name))
                    continue;
                bool show = box.IsChecked == true;
                columnsStatus[name] = show;
                GridViewColumn column = customColumns[name];
                // The Contains test keeps a shown column from being added twice; a column that is
                // shown again is appended at the end of the grid.
                if (show && !NodeTree.Columns.Contains(column))
                    NodeTree.Columns.Add(column);
                else if (!show)
                    NodeTree.Columns.Remove(column);
            }
        }

        /// <summary>
        /// Writes each row into its document (a changed name makes an existing document a
        /// save-as-new one, a folder becomes its SaveAsNewPath, a quantity its instance count in
        /// the parent configuration), then exports the tree.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewNodeItem item in AllItems(items))
            {
                DocumentNode node = item.Node;
                // Blank and unchanged names are ignored. Renaming an existing document turns it
                // into a save-as-new copy, which defaults to its current folder when the row has
                // none. The name is stored without its extension, so Bracket copy.part becomes
                // Bracket copy.
                if (!string.IsNullOrWhiteSpace(item.NodeName) && item.NodeName != node.Filename)
                {
                    if (node.IsExistingDocument)
                    {
                        node.IsSaveAsNewDoc = true;
                        if (string.IsNullOrEmpty(item.DestinationFolderPath))
                            node.SaveAsNewPath = Path.GetDirectoryName(node.ExistingFullPath);
                    }
                    node.Name = Path.GetFileNameWithoutExtension(item.NodeName);
                    node.ChangedSinceSave = true;
                }
                // Checked after the rename, so a freshly renamed existing document also takes the
                // row's folder; a blank folder leaves SaveAsNewPath as it is.
                if (node.IsSaveAsNewDoc || !node.IsExistingDocument)
                {
                    if (!string.IsNullOrWhiteSpace(item.DestinationFolderPath))
                        node.SaveAsNewPath = item.DestinationFolderPath;
                }
                ChildComponent component = item.CorrespondingChildComponent;
                // Written only when the quantity is positive, not below the instances that already
                // exist, and different from the current total: with 4 in total and 2 existing, 3
                // is applied while 1 or 4 is not.
                if (component != null && item.quantity > 0 && item.quantity >= component.ExistingInstanceCount && item.quantity != component.TotalInstanceCount)
                    item.ParentNode.SetChildInstanceCountForConfiguration(component.Parent.Name, component.Configuration, item.quantity, true);
            }
            // The window is closed first; the export then runs on the viewer against the model
            // just updated.
            Close();
            parentWindow.ExportStructure();
        }
    }
}
