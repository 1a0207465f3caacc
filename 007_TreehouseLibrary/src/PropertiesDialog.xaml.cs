/*
 * Shows and edits the properties of one or more document nodes: name, save location, merged
 * default properties, custom properties and, for a single non-drawing node, per-configuration
 * custom properties. SetViewedNodes must run first; it resets all state and copies node data into
 * CustomPropertyGroup rows, and each grid keeps a blank placeholder row as its last item. Grid,
 * combo and keyboard handlers edit those rows in place, with currentDataGrid naming the grid they
 * act on. The OK button validates the name, calls UpdateViewedNodes to write the rows back into
 * the nodes, and raises DialogClosed. Closing the window only hides it unless
 * ParentView.closeAllWindows is set, so one instance can be reused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Treehouse_Properties;
using System.IO;
using TreehouseModel;
using TreehouseFileInterface;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Date = TreehouseModel.Date;


namespace TreehouseLibrary
{
    public partial class PropertiesDialog : Window,INotifyPropertyChanged
    {
        // fields
        private TreehouseModel.HashSet<DocumentNode> viewedNodes;
        /// <summary>
        /// Grid that the selection, delete, edit and key handlers act on; it is set only when the
        /// custom or configuration tab is selected, and several handlers return early while it is
        /// still null.
        /// </summary>
        public DataGrid currentDataGrid;
        /// <summary>
        /// Backing field for RowDeleteButton; it is written through the property so that bindings
        /// get a change notification.
        /// </summary>
        private bool rowDeleteButton = false;
        /// <summary>
        /// Display names of all viewed nodes joined with ", " in SetViewedNodes, e.g. "a, b" for
        /// two nodes; for a single node it is that node's name.
        /// </summary>
        private string nodeNames;
        /// <summary>
        /// Save location shown in the dialog; with several nodes it holds their SaveAsNewPath
        /// values joined with ", ", so it is only a real folder for one node or after a folder is
        /// picked.
        /// </summary>
        private string fileLocation;
        /// <summary>
        /// Static, so it is shared by every dialog instance; it holds the first viewed node and is
        /// read when a Value cell is checked in dataGrid_CellEditEnding.
        /// </summary>
        public static TreehouseModel.DocumentNode SelectedNode = null;
        /// <summary>
        /// True when the dialog was opened to save the nodes as new documents; this switches name
        /// and location handling in several handlers.
        /// </summary>
        private bool isForSaveAsNewDoc;
        private VisualTreeViewer _parentView;
        /// <summary>
        /// Rows of the custom property grid; after SetViewedNodes the last item is always the blank
        /// placeholder row used to type a new property.
        /// </summary>
        private ObservableCollection<CustomPropertyGroup> customProperties = new ObservableCollection<CustomPropertyGroup>();
        /// <summary>
        /// Pairs each decorated configuration name with that configuration's grid rows; lookups
        /// scan it linearly and match on the exact decorated name held by configCombo.
        /// </summary>
        private TreehouseModel.HashSet<KeyValuePair<string, ObservableCollection<CustomPropertyGroup>>> configVsCustomProperties = new TreehouseModel.HashSet<KeyValuePair<string, ObservableCollection<CustomPropertyGroup>>>();
        private MergedDefaultProperties defaultProperties = new MergedDefaultProperties();
        /// <summary>
        /// Rows typed into the placeholder row while several nodes are viewed; UpdateViewedNodes
        /// appends them to every node, because its merge only rewrites properties a node already
        /// had.
        /// </summary>
        private List<CustomPropertyGroup> NewAddedProperties = new List<CustomPropertyGroup>();
        /// <summary>
        /// Last accepted text of the name box; nameBox_TextChanged restores it when the new text
        /// has an invalid file name character or is too long.
        /// </summary>
        private string lastGoodName = "";

        /// <summary>
        /// Registered under the name "DialogTitle" so that XAML bound to DialogTitle, such as the
        /// window title, follows changes made through the property below.
        /// </summary>
        public static readonly DependencyProperty MyTitleProperty = DependencyProperty.Register("DialogTitle", typeof(string), typeof(PropertiesDialog), new UIPropertyMetadata(null));

        // properties
        public event EventHandler DialogClosed;

        /// <summary>
        /// Drives the row delete button; setting it raises PropertyChanged so the bound button
        /// updates.
        /// </summary>
        public bool RowDeleteButton
        {
            get { return rowDeleteButton; }
            set { rowDeleteButton = value; Notify("RowDeleteButton"); }
        }

        public string DialogTitle
        {
            get { return (string)GetValue(MyTitleProperty); }
            set {SetValue(MyTitleProperty, value);}
        }
        public ObservableCollection<CustomPropertyGroup> CustomProperties
        {
            get { return customProperties; }
        }

        /// <summary>
        /// Rows for the configuration selected in configCombo. When nothing is selected or no key
        /// matches, a new empty collection is returned, which is not stored in
        /// configVsCustomProperties, so rows edited in it are not kept.
        /// </summary>
        public ObservableCollection<CustomPropertyGroup> ConfigSpecificCustomProperties
        {
            get
            {
                String selectedConfig = configCombo.SelectedItem as string;
                foreach (KeyValuePair<string, ObservableCollection<CustomPropertyGroup>> pair in configVsCustomProperties)
                {
                    if (pair.Key.Equals(selectedConfig))
                    {
                        return pair.Value;
                    }
                }
                return new ObservableCollection<CustomPropertyGroup>();
            }
        }

        public MergedDefaultProperties DefaultProperties
        {
            get { return defaultProperties; }
        }

        public string NodeNames
        {
            get { return nodeNames; }
        }

        /// <summary>
        /// The setter raises no notification; code that changes the location calls
        /// Notify("FileLocation") itself.
        /// </summary>
        public string FileLocation
        {
            get { return fileLocation; }
            set { fileLocation = value; }
        }

        /// <summary>
        /// Setting the parent view also calls its InitializeLists every time. The OK, folder and
        /// closing handlers read Settings and other members from it, so it must be set before those
        /// run.
        /// </summary>
        public VisualTreeViewer ParentView
        {
            get
            {
                return _parentView;
            }
            set
            {
                _parentView = value;
                _parentView.InitializeLists();
            }
        }

        //Methods
        public PropertiesDialog()
        {
            // The components are initialized before DataContext is set, so the named controls
            // exist when bindings on this window are resolved.
            this.InitializeComponent();
            this.defaultPropertiesTab.DataContext = this;
            // Bind myself to window Title Bar Text
            this.DataContext = this;
            // Renumbers the custom rows whenever rows are removed; adds do not trigger any work in
            // the handler.
            customProperties.CollectionChanged += CustomProperties_CollectionChanged;
        }

        /// <summary>
        /// Only raises DialogClosed and does not close or hide the window; OK, Cancel and Escape
        /// all end up here, and the owner decides what to do next.
        /// </summary>
        private void OnDialogClosed()
        {
            // Raise the event by using the () operator.
            if (DialogClosed != null)
                DialogClosed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reset to false by SetViewedNodes and set to true at the start of every OK click, even
        /// when validation then stops the dialog from closing.
        /// </summary>
        public bool OkButtonPressed
        {
            get;
            set;
        }
        //Event Handlers
        private void okButton_Click(object sender, EventArgs e)
        {
            OkButtonPressed = true;
            // An empty name blocks OK: the header turns red and a balloon points at the box. A
            // non-empty name turns the header back to black.
            if (nameBox.Text == "")
            {
                nameBoxHeader.Foreground = Brushes.Red;
                String mstr = Application.Current.FindResource("The Document Name cannot be empty.").ToString();
                BalloonMessage msg = new BalloonMessage(nameBox, mstr, BalloonMessage.Position.Left);
                msg.Show();
                return;
            }
            else
                nameBoxHeader.Foreground = Brushes.Black;
            // The confirmation is shown only when a single node is saved as new with its name
            // unchanged, and only until the user ticks the don't-show-again box, which is then
            // saved in the parent's settings. Cancelling the confirmation leaves the dialog open
            // without writing anything.
            if (viewedNodes.Count == 1 && isForSaveAsNewDoc && nodeNames == nameBox.Text && !ParentView.Settings.DontShowFileNameConflictingMessageAgain)
            {
                ConfirmationDialog cd = new ConfirmationDialog();
                cd.MessageText = StringUtils.FindResource("Selecting OK will set this file to be saved into the export destination folder with the current Document Name.");
                cd.ConfirmationText = StringUtils.FindResource("Do you want to continue?");
                if (cd.ShowDialog() == true)
                {
                    if (cd.DontShowAgainCheck.IsChecked == true)
                        ParentView.Settings.DontShowFileNameConflictingMessageAgain = true;
                }
                else
                    return;
            }
            // The values are written back to the nodes before DialogClosed is raised, so listeners
            // see the updated nodes.
            UpdateViewedNodes();
            OnDialogClosed();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            OnDialogClosed();
        }
        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            // The help file path comes from the parent view type; if the shell cannot start it,
            // the path is shown in a message box with the error text.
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

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for a single property name, and does nothing when no handler is
        /// attached.
        /// </summary>
        private void Notify(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private void ChangePropertiesDialogTitle(String titleText)
        {
            this.DialogTitle = titleText;
        }

        /// <summary>
        /// Loads the dialog for a set of nodes and resets all editing state: flags, name and
        /// location, the merged default properties, the custom rows (grouping equal properties
        /// across nodes), the BOM combo and, for exactly one node, the per-configuration rows.
        /// activeConfig, when it is not empty, chooses the configuration selected first.
        /// viewedNodes must not be empty, because viewedNodes.First is read without a check.
        /// </summary>
        public void SetViewedNodes(TreehouseModel.HashSet<DocumentNode> viewedNodes, bool IsForSaveAsNewDoc, String activeConfig)
        {
            OkButtonPressed = false;
            this.isForSaveAsNewDoc = IsForSaveAsNewDoc;
            this.viewedNodes = viewedNodes;
            // The header text switches between a singular and a plural resource string, depending
            // on whether one node or several are viewed.
            nameBoxHeader.Text = viewedNodes.Count == 1 ? Application.Current.FindResource("File Name:").ToString() : Application.Current.FindResource("File Names:").ToString();
            FileLocationHeader.Text = Application.Current.FindResource("File Location:").ToString();
            String dialogTitle = isForSaveAsNewDoc ? Application.Current.FindResource("Save As New Document").ToString() : Application.Current.FindResource("Properties").ToString();
            ChangePropertiesDialogTitle(dialogTitle);
            // Single existing nodes are by default read only
            if (viewedNodes.Count == 1 && !viewedNodes.First.IsExistingDocument && !isForSaveAsNewDoc && !viewedNodes.First.IsSaveAsNewDoc)
            {
                nameBox.IsEnabled = true;
                fileLocationTextBox.IsEnabled = true;
                fileLocationButton.IsEnabled = true;
                templateNameField.Text = Path.GetFileName(viewedNodes.First.Template.TemplatePath);
                templateNameField.ToolTip = viewedNodes.First.Template.TemplatePath;
                templateNameField.Visibility = Visibility.Visible;
                templateNameHeader.Visibility = Visibility.Visible;
            }
            else
            {
                nameBox.IsEnabled = false;
                fileLocationTextBox.IsEnabled = false;
                fileLocationButton.IsEnabled = false;
                templateNameField.Visibility = System.Windows.Visibility.Collapsed;
                templateNameHeader.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Save-as, either for the whole dialog or for a single node already marked as save-as,
            // turns name and location editing back on after the block above.
            if (isForSaveAsNewDoc || (viewedNodes.Count == 1 && viewedNodes.First.IsSaveAsNewDoc))
            {
                nameBox.IsEnabled = true;
                fileLocationTextBox.IsEnabled = true;
                fileLocationButton.IsEnabled = true;
            }
            // All state from an earlier call is dropped here, so reusing the hidden dialog for
            // other nodes starts clean.
            customProperties.Clear();
            Dictionary<CustomProperty, CustomPropertyGroup> mappedProperties = new Dictionary<CustomProperty, CustomPropertyGroup>();
            int rowNumber = 0;
            SelectedNode = viewedNodes.First;
            RowDeleteButton = false;
            NewAddedProperties.Clear();
            configVsCustomProperties.Clear();

            // Set the Default Properties tab
            defaultProperties = new MergedDefaultProperties(viewedNodes);
            Notify("DefaultProperties");

            fileLocation = "";
            nodeNames = "";
            // index counts the nodes already handled, so that a separator is placed after every
            // node but the last.
            int index = 0;
            // Set the Custom Properties tab
            foreach (DocumentNode node in viewedNodes)
            {
                // Locations are joined with ", " only while the text built so far is not empty;
                // nodes with paths "C:\a" and "C:\b" give "C:\a, C:\b", but if the first path is
                // empty the second is added with no separator.
                this.FileLocation += node.SaveAsNewPath;
                // A virtual node with an imported file name shows that name instead of its Name.
                if (node.IsVirtual && node.ImportedFileName.Length > 0)
                    nodeNames += node.ImportedFileName;
                else
                    nodeNames += node.Name;
                if (index < viewedNodes.Count - 1)
                {
                    nodeNames += ", ";
                    if (!String.IsNullOrEmpty(this.FileLocation))
                    {
                        this.FileLocation += ", ";
                    }
                }
                // The dictionary uses CustomProperty equality, so a property that counts as equal
                // on several nodes becomes one row holding all of them. rowNumber is only
                // increased when a new row is created, so row numbers run 1, 2, 3 in first-seen
                // order.
                foreach (CustomProperty prop in node.CustomProperties)
                {
                    if (!mappedProperties.ContainsKey(prop))
                    {
                        mappedProperties.Add(prop, new CustomPropertyGroup(prop, ++rowNumber));
                    }
                    else
                    {
                        mappedProperties[prop].AddPropertyToGroup(prop);
                    }
                }
                index++;
            }
            // The name box shows the joined names; with several nodes it is disabled above, so the
            // joined text is never taken as a single name.
            this.nameBox.Text = this.nodeNames;
            nameBox.Background = Brushes.White;
            // The loaded names become the fallback text used by nameBox_TextChanged.
            lastGoodName = this.nodeNames;
            Notify("FileLocation");
            Notify("NodeNames");
            foreach (KeyValuePair<CustomProperty, CustomPropertyGroup> pair in mappedProperties)
            {
                customProperties.Add(pair.Value);
            }
            // The BOM combo lists each custom property name and then "- None -", which is selected
            // by default as the last item.
            customBOMCombo.Items.Clear();
            foreach(CustomPropertyGroup p in customProperties)
            {
                customBOMCombo.Items.Add(p.Exemplar.PropertyName);
            }
            customBOMCombo.Items.Add(Application.Current.FindResource("- None -").ToString());
            customBOMCombo.SelectedIndex = customBOMCombo.Items.Count - 1;

            // New Rows
            CustomPropertyGroup newProp = new CustomPropertyGroup(++rowNumber);
            customProperties.Add(newProp);

            // Set the configuration specific properties tab
            if (viewedNodes.Count == 1)
            {
                DocumentNode node = viewedNodes.First;
                List<string> names = new List<string>();
                foreach (Configuration config in node.Configurations())
                {
                    names.Add(StringUtils.GetDecoratedConfigName(config));
                }
                if (names.Count > 0)
                {
                    foreach (string name in names)
                    {
                        // Row numbers restart at 1 for each configuration, because each
                        // configuration has its own grid collection.
                        rowNumber = 0;
                        Dictionary<CustomProperty, CustomPropertyGroup> configProps = new Dictionary<CustomProperty, CustomPropertyGroup>();
                        // The lookup uses the decorated name with its leading spaces removed; a
                        // configuration that is not found still gets a collection, holding only
                        // the placeholder row.
                        Configuration c = node.GetConfiguration(name.TrimStart(' '));
                        if (c != null)
                        {
                            foreach (CustomProperty prop in c.CustomProperties)
                            {
                                if (!configProps.ContainsKey(prop))
                                {
                                    configProps.Add(prop, new CustomPropertyGroup(prop, ++rowNumber));
                                }
                            }
                        }
                        ObservableCollection<CustomPropertyGroup> childCustomProperties = new ObservableCollection<CustomPropertyGroup>();
                        // The renumbering handler is attached before the rows are added; it acts
                        // only on removals, so these adds do nothing in it.
                        childCustomProperties.CollectionChanged += configCustomProperties_CollectionChanged;
                        foreach (KeyValuePair<CustomProperty, CustomPropertyGroup> pair in configProps)
                        {
                            childCustomProperties.Add(pair.Value);
                        }
                        //Creating new rows
                        newProp = new CustomPropertyGroup(++rowNumber);
                        childCustomProperties.Add(newProp);
                        configVsCustomProperties.Add(new KeyValuePair<string, ObservableCollection<CustomPropertyGroup>>(name, childCustomProperties));
                    }
                }
                // The combo lists the decorated names and starts with nothing selected; that is
                // replaced by activeConfig when one is given, and otherwise the grid binds to an
                // empty, unstored collection.
                this.configCombo.ItemsSource = names;
                this.configCombo.SelectedItem = null;
                if (!string.IsNullOrEmpty(activeConfig))
                {
                    this.configCombo.SelectedItem = StringUtils.GetDecoratedConfigName(viewedNodes.First.GetConfiguration(activeConfig));
                }
                // The grid bound to ConfigSpecificCustomProperties is told to read it again now
                // that the collections and selection have changed.
                PropertyChanged(this, new PropertyChangedEventArgs("ConfigSpecificCustomProperties"));
                configSpecificPropertyTab.IsEnabled = true;
            }
            else
            {
                configSpecificPropertyTab.IsEnabled = false;
                tabControl.SelectedIndex = 0;
            }
            // When any viewed node is a drawing, the configuration tab is hidden and the first tab
            // is selected, even if it was enabled above.
            bool containsDrawing = false;
            foreach (DocumentNode d in viewedNodes)
            {
                if (d.IsDrawing)
                {
                    containsDrawing = true;
                    break;
                }
            }
            if (containsDrawing)
            {
                configSpecificPropertyTab.Visibility = Visibility.Hidden;
                tabControl.SelectedIndex = 0;
            }
            else
            {
                configSpecificPropertyTab.Visibility = Visibility.Visible;
            }
        }       

        /// <summary>
        /// Writes the dialog's state back into every viewed node. Default properties are copied
        /// only where the merged value is the same on all nodes. Save-as sets the name and path.
        /// For a single node its custom and configuration properties are replaced by the grid rows;
        /// for several nodes each node's existing properties are merged with the shared rows. Every
        /// node is flagged as changed.
        /// </summary>
        public void UpdateViewedNodes()
        {
            foreach (DocumentNode node in viewedNodes)
            {
                //Default properties
                if (defaultProperties.AuthorHomogeneous)
                {
                    node.DefaultProperties.author = defaultProperties.Author;
                }
                if (defaultProperties.CommentsHomogeneous)
                {
                    node.DefaultProperties.comments = defaultProperties.Comments;
                }
                if (defaultProperties.KeywordsHomogeneous)
                {
                    node.DefaultProperties.keywords = defaultProperties.Keywords;
                }
                if (defaultProperties.SubjectHomogeneous)
                {
                    node.DefaultProperties.subject = defaultProperties.Subject;
                }
                if (defaultProperties.TitleHomogeneous)
                {
                    node.DefaultProperties.title = defaultProperties.Title;
                }

                // In save-as mode a single node takes the name and location from the dialog. With
                // several nodes the boxes hold their joined names and locations, so each node keeps
                // its own name, and takes the location only when a folder was chosen.
                if (isForSaveAsNewDoc)
                {
                    node.IsSaveAsNewDoc = true;
                    if (viewedNodes.Count == 1)
                    {
                        node.Name = nameBox.Text;
                    }
                    // A single node always takes the location; with several nodes fileLocation
                    // holds joined paths, so it is applied only when it names a folder that
                    // exists, for example one chosen with the folder button.
                    if (viewedNodes.Count == 1 || Directory.Exists(this.fileLocation))
                    {
                        node.SaveAsNewPath = this.fileLocation;
                    }
                    Notify("NodeNames");
                    node.Notify("SavedAsNewDoc");
                }
                // Every viewed node is flagged as changed even when nothing was edited, because OK
                // always writes through this method.
                node.ChangedSinceSave = true;
                node.ExistingPropertyChanged = true;
            }
            // The single-node case rebuilds the property lists from the grid rows in row order,
            // dropping the placeholder row, which is recognized by its "<" + resource + ">" name.
            if (viewedNodes.Count == 1)
            {
                DocumentNode node = viewedNodes.First;
                node.CustomProperties.Clear();
                foreach (CustomPropertyGroup cpg in customProperties)
                {
                    if (!cpg.Exemplar.PropertyName.Equals("<" + Application.Current.FindResource("Type a new property").ToString() + ">"))
                    {
                        node.CustomProperties.Add(CreateCustomProperty(cpg));
                    }
                }
                foreach (KeyValuePair<string, ObservableCollection<CustomPropertyGroup>> pair in configVsCustomProperties)
                {
                    // Each configuration is found again by its decorated name with leading spaces
                    // trimmed; names that no longer resolve are skipped, and their rows are
                    // discarded.
                    Configuration c = node.GetConfiguration(pair.Key.TrimStart(' '));
                    if (c != null)
                    {
                        c.CustomProperties.Clear();
                        foreach (CustomPropertyGroup cpg in pair.Value)
                        {
                            if (!cpg.Exemplar.PropertyName.Equals("<" + Application.Current.FindResource("Type a new property").ToString() + ">"))
                            {
                                c.CustomProperties.Add(CreateCustomProperty(cpg));
                            }
                        }
                        // The configuration is reported as containing a change whenever its row
                        // collection is not empty, and that count includes the placeholder row.
                        if (pair.Value.Count > 0)
                        {
                            node.AddConfigurationThatContainsChange(c);
                        }
                    }
                }
                node.Notify("NameFromPropertiesDialog");
            }
            else
            {
                // In the merge, each node's original properties are saved and the list cleared.
                // Then, for each grid row in order, the first saved property that PropertiesEqual
                // matches is kept as it was if the row shows the Multiple Values text, or rebuilt
                // from the row otherwise. Properties whose rows were deleted are dropped, and rows
                // that match none of the node's properties are not added here.
                foreach (DocumentNode node in viewedNodes)
                {
                    TreehouseModel.HashSet<CustomProperty> nodeProperties = new TreehouseModel.HashSet<CustomProperty>();
                    foreach (CustomProperty prop in node.CustomProperties)
                    {
                        nodeProperties.Add(prop);
                    }
                    node.CustomProperties.Clear();
                    foreach (CustomPropertyGroup prop in customProperties)
                    {
                        foreach (CustomProperty p in nodeProperties)
                        {
                            if (prop.Exemplar.PropertiesEqual(p))
                            {
                                // for multi value leave the original input as it was
                                if (prop.Exemplar.EvaluatedValue.Equals(Application.Current.FindResource("Multiple Values").ToString()))
                                {
                                    node.CustomProperties.Add(p);
                                   
                                }
                                else
                                    node.CustomProperties.Add(CreateCustomProperty(prop));
                                break;
                            }
                        }
                    }
                    // Rows typed into the placeholder while several nodes were viewed are added to
                    // every node, after the merged properties.
                    foreach (CustomPropertyGroup prop in NewAddedProperties)
                    {
                        node.CustomProperties.Add(CreateCustomProperty(prop));
                    }
                    node.Notify("NameFromPropertiesDialog");
                }
            }
        }

        /// <summary>
        /// Builds a new property of the row's type from the row's exemplar name and value text. Any
        /// type not handled by the switch, such as Unknown, returns null.
        /// </summary>
        private CustomProperty CreateCustomProperty(CustomPropertyGroup cpg)
        {
            
            switch (cpg.Exemplar.PropertyType)
            {
                case CustomProperty.PropertyTypes.Date:
                    return new CustomDateProperty(cpg.Exemplar.PropertyName, cpg.Exemplar.ValueTextExp);
                case CustomProperty.PropertyTypes.Number:
                    return new CustomNumberProperty(cpg.Exemplar.PropertyName, cpg.Exemplar.ValueTextExp);
                case CustomProperty.PropertyTypes.String:
                    // For a string row that holds an expression, the stored value is the evaluated
                    // result with the expression kept alongside it, except when the result is
                    // "N/A", where the expression is used as the value too. A plain string row
                    // stores its text with an empty expression.
                    if (cpg.Exemplar.IsValueTextExp)
                    {
                        // Replacing N/A with Value Text Exp is enough as N/A is given preference only if there was no Value/Text Expression
                        if (cpg.Exemplar.EvaluatedValue.Equals("N/A"))
                            return new CustomStringProperty(cpg.Exemplar.PropertyName, cpg.Exemplar.ValueTextExp, cpg.Exemplar.ValueTextExp);
                        return new CustomStringProperty(cpg.Exemplar.PropertyName, cpg.Exemplar.EvaluatedValue, cpg.Exemplar.ValueTextExp);
                    }
                    return new CustomStringProperty(cpg.Exemplar.PropertyName, cpg.Exemplar.ValueTextExp, "");
                case CustomProperty.PropertyTypes.YesNo:
                    return new CustomYesNoProperty(cpg.Exemplar.PropertyName, cpg.Exemplar.ValueTextExp);
            }
            return null;
        }

        /// <summary>
        /// Only acts for a single node. Outside save-as, text that differs from the node's name is
        /// put back to that name, because nameBox_TextChanged already renames the node for every
        /// accepted edit. In save-as, a name whose file name with the node's extension already
        /// belongs to a document is put back to the original name.
        /// </summary>
        private void nameBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (viewedNodes.Count > 1)
                return;
            DocumentNode node = viewedNodes.First;
            TextBox tb = sender as TextBox;
            if (tb.Text == "")
            {
                nameBoxHeader.Foreground = Brushes.Red;
            }
            else
            {
                nameBoxHeader.Foreground = Brushes.Black;
            }
            if (tb.Text != node.Name && !isForSaveAsNewDoc)
            {
                nodeNames = tb.Text = node.Name;
                Notify("NodeNames");
                tb.Background = Brushes.White;
                tb.ToolTip = null;
            }
            if (isForSaveAsNewDoc && DocumentNode.DocumentNodeWithFilename(tb.Text+viewedNodes.First.Extension)!=null)
            {
                nodeNames = tb.Text = node.Name;
            }
           
        }

        /// <summary>
        /// Checks each edit of the name for a single node that is new or being saved as new, and
        /// does nothing for several nodes or for an existing document outside save-as. The full
        /// file name adds the template extension unless the text already ends with it in lower
        /// case; for a template extension ".ext", "part" and "part.EXT" give "part.ext" and
        /// "part.EXT.ext".
        /// </summary>
        private void nameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (viewedNodes.Count == 0)
                return;
            if (viewedNodes.Count > 1 || (viewedNodes.First.IsExistingDocument && !isForSaveAsNewDoc))
                return;
            DocumentNode node = viewedNodes.First;
            TextBox tb = sender as TextBox;
            String fullName = "";
            if (node.Template != null)
            {
                if (tb.Text.ToLower().EndsWith(node.Template.Extension))
                {
                    fullName = tb.Text;
                }
                else
                {
                    fullName = tb.Text + node.Template.Extension;
                }
            }
            else
            {
               fullName = tb.Text + viewedNodes.First.Extension;
            }
            // check for a file name with illegal characters
            // GetLastIndex will return -1 if no match is found  - only save filenames without these characters
            if ((tb.Text.LastIndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0) || tb.Text.Length > 249)
            {
                // back up once
                int idx = tb.CaretIndex - 1;
                tb.Text = this.lastGoodName;
                // reset the position of the cursor if it is in a valid spot
                if (idx >= 0 && idx <= tb.Text.Length)
                {
                    tb.CaretIndex = idx;
                }
            }
            else if (DocumentNode.FilenameIsUnique(fullName))
            {
                if (!isForSaveAsNewDoc)
                {
                    node.Name = tb.Text;
                    this.nodeNames = tb.Text;
                    node.Notify("NameFromPropertiesDialog");
                    Notify("NodeNames");
                }
                tb.Background = Brushes.White;
                tb.ToolTip = null;
            }
            else if ((DocumentNode.DocumentNodeWithFilename(fullName)) != null)
            {
                tb.Background = Brushes.LightPink;
                tb.ToolTip = Application.Current.FindResource("Filename conflicts with another document in hierarchy.").ToString();
            }
            // This runs after every branch, including the restore above, so an invalid character
            // restores the old text, which becomes the new last good name again.
            this.lastGoodName = tb.Text;
        }

        /// <summary>
        /// Lets the user pick an export folder, starting from the last one used when one is stored.
        /// A folder chosen here is saved in the parent's settings and becomes the dialog's
        /// location; cancelling changes nothing.
        /// </summary>
        private void DestinationButton_Click(object sender, RoutedEventArgs e)
        {
            FolderSelectDialog dlg = new FolderSelectDialog();
            if (ParentView.Settings.LastExportDirectory != "")
            {
                dlg.InitialDirectory = ParentView.Settings.LastExportDirectory;
            }
            dlg.Description = Application.Current.FindResource("Select destination folder for export.").ToString();
            // The process's main window is passed as the owner of the folder dialog.
            IntPtr parent = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            if (dlg.ShowDialog(parent))
            {
                string fileLocation = dlg.SelectedPath;
                // save setting to settings file
                ParentView.Settings.LastExportDirectory = fileLocation;
                // change the property dialog
                this.fileLocation = fileLocation;
                Notify("FileLocation");
            }
        }

        /// <summary>
        /// Only acts for a single node; outside save-as it clears the pink background and tooltip
        /// of the location box whenever its text differs from the node's name.
        /// </summary>
        private void fileLocationBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (viewedNodes.Count > 1)
                return;
            DocumentNode node = viewedNodes.First;
            TextBox tb = sender as TextBox;
            if (tb.Text != node.Name && !isForSaveAsNewDoc)
            {
                tb.Background = Brushes.White;
                tb.ToolTip = null;
            }
        }

        /// <summary>
        /// Outside save-as, for a single new node, each edit that names a folder that exists
        /// becomes the node's SaveAsNewPath right away; text that is not an existing folder is
        /// ignored.
        /// </summary>
        private void fileLocationBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (viewedNodes.Count == 0)
                return;
            if (viewedNodes.Count > 1 || (viewedNodes.First.IsExistingDocument && !isForSaveAsNewDoc))
                return;
            DocumentNode node = viewedNodes.First;
            String path = (sender as TextBox).Text;
            if (Directory.Exists(path) && !isForSaveAsNewDoc)
            {
                node.SaveAsNewPath = path;
            }
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Switching configuration rebinds the configuration grid and rebuilds the configuration
        /// BOM combo from that configuration's row names, leaving out the placeholder row and
        /// ending with "- None -", which is selected.
        /// </summary>
        private void configCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PropertyChanged(this, new PropertyChangedEventArgs("ConfigSpecificCustomProperties"));
            string currentConfig = configCombo.SelectedItem as string;
            this.configBOMCombo.Items.Clear();
            foreach (KeyValuePair<string, ObservableCollection<CustomPropertyGroup>> pair in configVsCustomProperties)
            {
                if (pair.Key.Equals(currentConfig))
                {
                    foreach (CustomPropertyGroup p in pair.Value)
                    {
                        if (!p.Exemplar.PropertyName.Equals("<" + Application.Current.FindResource("Type a new property").ToString() + ">"))
                        {
                            configBOMCombo.Items.Add(p.Exemplar.PropertyName);
                        }
                    }
                    break;
                }
            }
            configBOMCombo.Items.Add(Application.Current.FindResource("- None -").ToString());
            configBOMCombo.SelectedIndex = configBOMCombo.Items.Count - 1;
        }

        /// <summary>
        /// Return while a text box has focus acts as the OK button and stops here. Escape raises
        /// DialogClosed. Delete removes the selected rows of the current grid.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return && Keyboard.FocusedElement is TextBox)
            {
                okButton_Click(this, EventArgs.Empty);
                return;
            }
            if (e.Key == Key.Escape)
            {
                OnDialogClosed();
            }
            if(e.Key == Key.Delete)
            {
                RowDeleteButton_Click(null, e);
            }
            
        }

        /// <summary>
        /// The grid cursor is loaded from the assembly resource the first time it is needed and
        /// reused after that.
        /// </summary>
        private Cursor gridCur;
        private Cursor GridCursor
        {
            get
            {
                if (gridCur == null)
                {
                    Stream cursorStream = Application.GetResourceStream(new Uri("/TreehouseLibrary;component/images/GridCursor.cur", UriKind.Relative)).Stream;
                    gridCur = new Cursor(cursorStream);
                }
                return gridCur;
            }
        }

        /// <summary>
        /// Cells in the column without a header, the row-header column, show the grid cursor on
        /// hover.
        /// </summary>
        private void DataGridCell_MouseMove(Object sender, MouseEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null && cell.Column.Header == null)
            {
                cell.Cursor = GridCursor;
            }
        }

        /// <summary>
        /// Only the selected rows get the black highlight; when nothing is selected the delete
        /// button is turned off.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (CustomPropertyGroup cp in currentDataGrid.Items)
            {
                cp.IsBlackBackground = false;
            }
            foreach (CustomPropertyGroup cp in currentDataGrid.SelectedItems)
            {
                cp.IsBlackBackground = true;
            }
            if (currentDataGrid.SelectedItems.Count == 0)
            {
                RowDeleteButton = false;
            }
        }

        /// <summary>
        /// A click on the headerless column of any row except the placeholder row selects whole
        /// rows, in extended mode, and enables delete. With 4 items the placeholder's RowIndex is
        /// "4", so a click on its header falls to the single-cell branch. The clicked cell is then
        /// focused and selected, or its row is selected in full-row mode, unless it is editing or
        /// read-only.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell == null || currentDataGrid == null)
                return;
            CustomPropertyGroup cp = null;
            DataGridRow dgr = FindVisualParent<DataGridRow>(cell);
            if (dgr != null && dgr.Item != null)
            {
                cp = dgr.Item as CustomPropertyGroup;
            }
            if (cell.Column.Header == null && !cp.RowIndex.Equals("" + currentDataGrid.Items.Count))
            {
                currentDataGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
                currentDataGrid.SelectionMode = DataGridSelectionMode.Extended;
                // just clicked the row header, select the entire row
                RowDeleteButton = true;
                currentDataGrid.CommitEdit();
                if (!currentDataGrid.IsFocused)
                    currentDataGrid.Focus();
            }
            else
            {
                currentDataGrid.SelectionUnit = DataGridSelectionUnit.CellOrRowHeader;
                currentDataGrid.SelectionMode = DataGridSelectionMode.Single;
                RowDeleteButton = false;
            }
            // focus the cell
            if (!cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    // A click on a Type cell sets the flag that lets TypeComboBox_SelectionChanged
                    // open the type drop-down once the editing combo appears.
                    if (cell.Column.Header.Equals(Application.Current.FindResource("Type").ToString()))
                    {
                        IsTypeDropDownOpen = true;
                    }
                    cell.Focus();
                }
                if (currentDataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                {
                    if (!cell.IsSelected)
                    {
                        cell.IsSelected = true;
                    }
                }
                else
                {
                    if(dgr!=null && !dgr.IsSelected)
                        dgr.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Returns the element itself if it is already a T, otherwise the nearest visual ancestor
        /// that is a T; it returns null when the walk reaches the root or a parent that is not a
        /// UIElement.
        /// </summary>
        public static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }
       

        /// <summary>
        /// Checks a committed edit in either grid. Only combo box editors are handled. For the
        /// Property Name column, an empty or duplicate name is put back to the row's old name. A
        /// name entered in the placeholder row turns that row into a real property and appends a
        /// new placeholder. For the Value column, the text is checked against the row's type.
        /// </summary>
        private void dataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            ComboBox tb = e.EditingElement as ComboBox;
            CustomPropertyGroup cpg = e.Row.Item as CustomPropertyGroup;           
            if (currentDataGrid == null || cpg == null || cpg.Exemplar == null || tb == null)
            {
                return;
            }
            if (e.Column.Header.Equals(Application.Current.FindResource("Property Name").ToString()))
            {
                // check for empty string
                if (tb.Text == "")
                {
                    tb.Text = cpg.Exemplar.PropertyName;
                    return;
                }
                // The duplicate check only sees rows whose containers are generated; rows without
                // a container return null and are skipped.
                for (int i = 0; i < currentDataGrid.Items.Count; i++)
                {
                    DataGridRow row = (DataGridRow)currentDataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                    if (row != null && row.Item != null)
                    {
                        CustomPropertyGroup duplicateProperty = row.Item as CustomPropertyGroup;
                        if (duplicateProperty != null && duplicateProperty.Exemplar != null && !duplicateProperty.Equals(cpg))
                        {
                            // we are looking at a duplicate
                            if (duplicateProperty.Exemplar.PropertyName.Equals(tb.Text))
                            {
                                MessageBox.Show("\"" + tb.Text + "\" " + Application.Current.FindResource("is a duplicate property name.").ToString(), Application.Current.FindResource("Treehouse").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                                tb.Text = cpg.Exemplar.PropertyName;
                                return;
                            }
                        }
                    }
                }
                cpg.Exemplar.PropertyName = tb.Text;
                // The placeholder row is the one whose RowIndex equals the item count: with 3
                // items it is "3". It keeps its name, gets the String type if it had none, and a
                // new placeholder numbered 4 is added to the grid's collection and to the matching
                // BOM combo.
                if (cpg.RowIndex.Equals("" + (currentDataGrid.Items.Count)))
                {

                    // editing last row, add new property
                    if (viewedNodes.Count > 1)
                    {
                        NewAddedProperties.Add(cpg);
                    }
                    int index = currentDataGrid.Items.Count;
                    cpg.IsLastRow = false;
                    if (cpg.Exemplar.PropertyType == CustomProperty.PropertyTypes.Unknown)
                    {
                        cpg.Exemplar.PropertyType = CustomProperty.PropertyTypes.String;
                    }
                    CustomPropertyGroup newProp = new CustomPropertyGroup(index + 1);
                    if (currentDataGrid.Name.Equals("customPropDataGrid"))
                    {
                        customBOMCombo.Items.Add(tb.Text);
                        customProperties.Add(newProp);
                    }
                    else
                    {
                        configBOMCombo.Items.Add(tb.Text);
                        //Find the config
                        string selectedConfig = configCombo.SelectedItem as string;
                        // The new placeholder goes into the collection of the configuration
                        // currently selected, the same collection the configuration grid is bound
                        // to.
                        foreach (KeyValuePair<string, ObservableCollection<CustomPropertyGroup>> pair in configVsCustomProperties)
                        {
                            if (pair.Key.Equals(selectedConfig))
                            {
                                pair.Value.Add(newProp);
                            }
                        }

                    }
                }
            }
            else if (e.Column.Header.Equals(Application.Current.FindResource("Value_TextExpression").ToString()))
            {
                if (IsValueValid(cpg.Exemplar.PropertyType, tb.Text))
                {
                    // A value that contains a quote followed by "SW-", together with "@" and this
                    // node's file name followed by a quote, is left as it was and not stored in
                    // the row.
                    string filename = SelectedNode.IsVirtual && SelectedNode.ImportedFileName.Length > 0 ? SelectedNode.ImportedFileName : SelectedNode.Filename;
                    filename += "\"";
                    if (tb.Text.Contains("\"SW-") && tb.Text.Contains("@" + filename))
                    {
                        return;
                    }
                    cpg.Exemplar.ValueTextExp = tb.Text;                    
                }
                else
                {
                    // An invalid value clears the cell and the row's value, and a warning names
                    // the row's type.
                    tb.Text = "";
                    cpg.Exemplar.ValueTextExp = tb.Text;
                    MessageBox.Show(Application.Current.FindResource("Invalid value entered for type").ToString() + " \"" + cpg.Exemplar.PropertyTypeStr + "\".", Application.Current.FindResource("Treehouse").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            
        }

        /// <summary>
        /// Checks that text fits a property type. Empty or null text is always valid. Numbers must
        /// parse in the current culture or, failing that, in the invariant culture; "abc" fails
        /// both, and the invariant Parse throws, which is caught and gives false. Dates must match
        /// one of the short date patterns of the culture of Date.DateReaderThread. Every other type
        /// accepts any text.
        /// </summary>
        public static bool IsValueValid(CustomProperty.PropertyTypes type, String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return true;
            }
            bool isValid = true;
            if (type == CustomProperty.PropertyTypes.Number)
            {
                try
                {
                    double compare;
                    if (!double.TryParse(value, out compare))
                        compare = Double.Parse(value, CultureInfo.InvariantCulture);
                }
                catch
                {
                    isValid = false;
                }
            }
            else if (type == CustomProperty.PropertyTypes.Date)
            {
                DateTime test;
                CultureInfo c=new CultureInfo(Date.DateReaderThread.CurrentCulture.Name);
                if (!DateTime.TryParseExact(value, c.DateTimeFormat.GetAllDateTimePatterns('d'), c, DateTimeStyles.None, out test))
                {
                    isValid = false;
                }
            }
            return isValid;
        }

        /// <summary>
        /// After any removal, all custom rows are numbered again from 1 in order, so the
        /// placeholder row stays the one whose RowIndex equals the count. When only one row is
        /// left, which is normally the placeholder, delete is turned off.
        /// </summary>
        private void CustomProperties_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                int index = 1;
                if (customProperties.Count == 1)
                {
                    RowDeleteButton = false;
                }
                foreach (CustomPropertyGroup cpg in customProperties)
                {
                    cpg.RowIndex = "" + index;
                    index++;
                }
            }
        }

        /// <summary>
        /// Does the same renumbering for the rows of the configuration selected in configCombo,
        /// which is the collection the configuration grid shows.
        /// </summary>
        private void configCustomProperties_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                int index = 1;
                string currentConfig = configCombo.SelectedItem as string;
                foreach (KeyValuePair<string, ObservableCollection<CustomPropertyGroup>> pair in configVsCustomProperties)
                {
                    if (pair.Key.Equals(currentConfig))
                    {
                        if (pair.Value.Count == 1)
                        {
                            RowDeleteButton = false;
                        }
                        foreach (CustomPropertyGroup cpg in pair.Value)
                        {
                            cpg.RowIndex = "" + index;
                            index++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes each selected row from the collection behind the current grid, and from
        /// NewAddedProperties for the custom grid. After each removal i is stepped back, because
        /// the removed row leaves the grid's selection and the next selected row moves into slot i.
        /// </summary>
        private void RowDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (currentDataGrid == null)
                return;
            for (int i = 0; i < currentDataGrid.SelectedItems.Count; i++)
            {
                CustomPropertyGroup c = currentDataGrid.SelectedItems[i] as CustomPropertyGroup;
                if (c != null)
                {
                    if (currentDataGrid.Name.Equals("customPropDataGrid"))
                    {
                        customProperties.Remove(c);
                        NewAddedProperties.Remove(c);
                        i--;
                        
                    }
                    else
                    {
                        string currentConfig = configCombo.SelectedItem as string;
                        foreach (KeyValuePair<string, ObservableCollection<CustomPropertyGroup>> pair in configVsCustomProperties)
                        {
                            if (pair.Key.Equals(currentConfig))
                            {
                                pair.Value.Remove(c);
                                i--;
                            }
                        }
                    }
                }
            }            
        }

        private void EditList_Click(object sender, RoutedEventArgs e)
        {
            // Opens the list editor as a modal dialog; this dialog's rows are not reloaded
            // afterwards.
            EditCustomPropertyList ecpl = new EditCustomPropertyList();
            ecpl.ShowDialog();
        }
        // Fields
        public static ObservableCollection<String> PropertyNamesList = new ObservableCollection<string>();
        /// <summary>
        /// Static lists, so they are shared by all dialog instances.
        /// </summary>
        public static List<String> TypesList = new List<string>();
        public static List<String> TextExpressionList = new List<string>();
        public static List<String> YesNo = new List<string>();
        
        /// <summary>
        /// Set when a Type cell is clicked and cleared when the type drop-down closes; it decides
        /// whether the type combo opens its drop-down on a selection change while it is closed.
        /// </summary>
        private bool IsTypeDropDownOpen;
        /// <summary>
        /// A choice made from the open drop-down sets the row's type, resets its value to "Yes" for
        /// the Yes-or-No type or to empty for any other type, and moves focus one cell to the
        /// right. A selection change while the drop-down is closed opens it only when a Type cell
        /// was just clicked.
        /// </summary>
        private void TypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = sender as ComboBox;
            if (c == null)
                return;
            if (c.IsDropDownOpen)
            {
                DataGridRow dataGridRow = FindVisualParent<DataGridRow>(c);
                if (dataGridRow != null)
                {
                    CustomPropertyGroup cpg = dataGridRow.Item as CustomPropertyGroup;
                    if (cpg != null && cpg.Exemplar != null)
                    {
                        cpg.Exemplar.PropertyTypeStr = c.SelectedItem as String;
                        if (c.SelectedItem.Equals(Application.Current.FindResource("Yes or No").ToString()))
                        {
                            cpg.Exemplar.ValueTextExp = "Yes";
                        }
                        else
                        {
                            cpg.Exemplar.ValueTextExp = "";
                        }
                    }
                }
                c.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
            }
            else
            {
                c.IsDropDownOpen = IsTypeDropDownOpen;
            }           
        }



        private void TypeComboBox_DropDownClosed(object sender, EventArgs e)
        {
            IsTypeDropDownOpen = false;
        }


        /// <summary>
        /// Selecting the custom tab makes its grid the current one, and the delete button follows
        /// whether that grid has a selection.
        /// </summary>
        private void customPropTab_Selected(object sender, RoutedEventArgs e)
        {
            currentDataGrid = customPropDataGrid;
            RowDeleteButton = currentDataGrid.SelectedItems.Count == 0 ? false : true;
        }

        /// <summary>
        /// Selecting the configuration tab makes the configuration grid the current one, and the
        /// delete button follows whether that grid has a selection.
        /// </summary>
        private void configSpecificPropertyTab_Selected(object sender, RoutedEventArgs e)
        {
            currentDataGrid = configPropDataGrid;
            RowDeleteButton = currentDataGrid.SelectedItems.Count == 0 ? false : true;
        }

        /// <summary>
        /// Moves between grid cells from the keyboard and then starts editing the new cell. Up and
        /// Down always move. Left and Right move out of a text box only when nothing is selected
        /// and the caret is at its start or end; with the caret at index 0, Left moves one cell
        /// left. Tab and Return in the Value column commit the edit without moving; elsewhere they
        /// move to the next cell. Escape raises DialogClosed, and Delete removes the selected rows.
        /// </summary>
        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement focusedObj = e.OriginalSource as UIElement;
            if (focusedObj == null)
                return;
            bool move = false;
            FocusNavigationDirection dir = FocusNavigationDirection.Next;
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                dir = (e.Key == Key.Up) ? FocusNavigationDirection.Up : FocusNavigationDirection.Down;
                move = true;
            }
            else if (e.Key == Key.Left || e.Key == Key.Right)
            {
                dir = (e.Key == Key.Left) ? FocusNavigationDirection.Left : FocusNavigationDirection.Right;
                if (focusedObj is TextBox)
                {
                    TextBox t = focusedObj as TextBox;
                    if (t.SelectionLength == 0 && ((e.Key == Key.Left && t.CaretIndex == 0) || (e.Key == Key.Right && t.CaretIndex == t.Text.Length)))
                    {
                        move = true;
                    }
                }
                else
                {
                    move = true;
                }
            }
            else if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                // The header is compared with the resource object itself, not its string, unlike
                // the other header checks.
                if (currentDataGrid.CurrentCell.Column.Header.Equals(Application.Current.FindResource("Value_TextExpression")))
                {
                    if (!(focusedObj is DataGridCell))
                        currentDataGrid.CommitEdit();
                    e.Handled = true;
                }
                else
                {
                    dir = FocusNavigationDirection.Next;
                    move = true;
                }
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                OnDialogClosed();
            }
            else if (e.Key == Key.Delete)
            {
                RowDeleteButton_Click(sender, e);
            }
            if (move)
            {
                e.Handled = true;
                focusedObj.MoveFocus(new TraversalRequest(dir));
                currentDataGrid.BeginEdit();
            }

        }

        /// <summary>
        /// Unless the parent is closing all windows, closing is cancelled and the dialog is only
        /// hidden with the parent's PropertiesOpen flag cleared, so the same instance can be shown
        /// again through SetViewedNodes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (ParentView.closeAllWindows == false)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
                ParentView.PropertiesOpen = false;
            }
            else
            {
                base.OnClosing(e);
            }
        }
    }
}
