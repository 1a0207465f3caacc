/*
 * An options panel that loads the parent window's settings into checkboxes, radio buttons, a
 * custom-property list and two editable folder lists, then writes the user's edits back. Assigning
 * ParentWindow or calling OpenDialog fills the controls through populateSettings. The OK and Apply
 * buttons go through ApplyChanges, which validates the input, copies each value into
 * parentWindow.Settings, runs a parent refresh only for values that changed, and persists the
 * settings. The folder lists are working copies, so add and remove edits reach the settings only
 * when ApplyChanges runs. The custom-property names come from a walk of the document tree plus
 * PropertiesDialog.PropertyNamesList.
 */
namespace TreehouseLibrary
{
    // System namespaces
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    // TreehouseObjectLib namespaces
    using TreehouseObjectLib;

    /// <summary>
    /// Interaction logic for OptionsControl.xaml
    /// </summary>
    public partial class OptionsControl
    {
        /// <summary>
        /// Gives access to Settings and receives every refresh call. Nearly every method reads it
        /// without a null check, so it must be assigned before the panel is opened or used.
        /// </summary>
        private VisualTreeViewer parentWindow;

        /// <summary>
        /// Raised by Notify so that bindings on IsOpen and the two folder-path properties update
        /// when those values change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void Notify(string propName)
        {
            // The event stays null until something subscribes, so with no listeners Notify does
            // nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// The setter immediately repopulates every control from the new window's Settings, which
        /// is why the value cannot be null.
        /// </summary>
        public VisualTreeViewer ParentWindow
        {
            set
            {
                this.parentWindow = value;
                populateSettings();
            }

            get
            {
                return this.parentWindow;
            }
        }

        private bool isOpen;
        /// <summary>
        /// Every change raises IsOpen, so bound UI can react to OpenDialog, CloseDialog and the
        /// hide-instead-of-close path in OnClosing.
        /// </summary>
        public bool IsOpen
        {
            set
            {
                this.isOpen = value;
                this.Notify("IsOpen");
            }

            get
            {
                return this.isOpen;
            }
        }

        private const double ClosedWidth = 74;
        private const double ClosedHeight = 74;

        /// <summary>
        /// Set by the template add and remove handlers; ApplyChanges checks it to decide whether to
        /// call UpdateTemplateList.
        /// </summary>
        private bool templatePathsChanged;
        /// <summary>
        /// Set by the drawing-folder add and remove handlers and cleared at the end of
        /// ApplyChanges. It triggers ImportDrawings only while drawing import is on.
        /// </summary>
        private bool drawingLocationPathsChanged;
        /// <summary>
        /// Keys compare case-insensitively under the current culture. If "Material" and "material"
        /// both occur, only the first name seen is kept, along with the type it was first seen
        /// with.
        /// </summary>
        private Dictionary<string, TreehouseModel.CustomProperty.PropertyTypes> uniqueProperties = new Dictionary<string, TreehouseModel.CustomProperty.PropertyTypes>(StringComparer.CurrentCultureIgnoreCase);
        private ObservableCollection<string> templateFolderPaths;
        private ObservableCollection<string> drawingLocationPaths;

        /// <summary>
        /// Each of these controls gets this panel as its DataContext, so their bindings resolve
        /// against the properties declared here.
        /// </summary>
        public OptionsControl()
        {
            this.InitializeComponent();
            this.templateFoldersListView.DataContext = this;
            this.drawingSerachLocationsListView.DataContext = this;
            this.AddTemplateLocation.DataContext = this;
            this.AddDrawingSearchFolder.DataContext = this;
        }

        /// <summary>
        /// Replacing the collection raises a change notification. The add and remove handlers edit
        /// it in place and then call Notify themselves.
        /// </summary>
        public ObservableCollection<string> TemplateFolderPaths
        {
            set
            {
                this.templateFolderPaths = value;
                this.Notify("TemplateFolderPaths");
            }

            get
            {
                return this.templateFolderPaths;
            }
        }

        public ObservableCollection<string> DrawingLocationPaths
        {
            set
            {
                this.drawingLocationPaths = value;
                this.Notify("DrawingLocationPaths");
            }

            get
            {
                return this.drawingLocationPaths;
            }
        }

        /// <summary>
        /// Update the Options Dialog with current settings
        /// </summary>
        private void populateSettings()
        {
            // The settings list is copied into a new collection, so list edits do not touch
            // Settings until ApplyChanges copies them back.
            ObservableCollection<string> tempFolders = new ObservableCollection<string>();
            foreach (string folder in this.parentWindow.Settings.TemplateDirectories) 
            {
                tempFolders.Add(folder);
            }

            this.TemplateFolderPaths = tempFolders;
            // ItemsSource is assigned directly as well as through the property, so the list shows
            // the new collection even without a binding.
            this.templateFoldersListView.ItemsSource = TemplateFolderPaths;

            ObservableCollection<string> drawingLocations = new ObservableCollection<string>();
            foreach (string drawingLocation in this.parentWindow.Settings.DrawingFolderLocations)
            {
                drawingLocations.Add(drawingLocation);
            }

            this.DrawingLocationPaths = drawingLocations;
            this.drawingSerachLocationsListView.ItemsSource = DrawingLocationPaths;

            this.ImportDrawingCheckBox.IsChecked = this.parentWindow.Settings.ImportDrawingsWithModels;
            // The drawing-folder controls start enabled or disabled to match the stored import
            // flag, the same way the checkbox handlers toggle them later.
            this.enableDrawingImportControls(this.parentWindow.Settings.ImportDrawingsWithModels);

            // Set the sharedUserOptions
            this.ShowQuickHelp.IsChecked = this.parentWindow.Settings.ShowQuickHelp;
            this.UseDrawersCheckBox.IsChecked = this.parentWindow.Settings.UseDrawingDrawers;
            this.UseGroupingCheckBox.IsChecked = this.parentWindow.Settings.UseLeafGroups;
            this.TreatPreviewsCheckBox.IsChecked = this.parentWindow.Settings.TreatPreviewImages;
            this.ShowActiveConfigCheckBox.IsChecked = this.parentWindow.Settings.ShowConfigNames;
            this.OpenCreatedDocumentsAfterExport.IsChecked = this.parentWindow.Settings.OpenCreatedDocumentsAfterExport;
            // When SWUtils.IsSWInstalled returns false, the open-after-export option stays visible
            // with its stored value but is disabled and drawn at half opacity.
            if (!TreehouseFileInterface.SWUtils.IsSWInstalled())
            {
                this.OpenCreatedDocumentsAfterExport.IsEnabled = false;
                this.OpenCreatedDocumentsAfterExport.Opacity = 0.5;
            }

            this.DisplaySuppressedDocuments.IsChecked = this.parentWindow.Settings.DisplaySuppressedDocs;

            this.IncludeFileImagesWhenSavingToExcel.IsChecked = this.ParentWindow.Settings.IncludeFileImagesWhenSavingToExcel;

            this.ShowFileImages.IsChecked = this.ParentWindow.Settings.ShowFileImages;

            this.ShowFileIcons.IsChecked = this.ParentWindow.Settings.ShowFileIcons;

            this.DisplayFileExtensions.IsChecked = this.ParentWindow.Settings.DisplayFileExtensions;

            this.fileNameRadioBtn.IsChecked = this.ParentWindow.Settings.ShowDocumentName;
            // IsChecked is a nullable bool, so the negation keeps the two radio buttons opposite:
            // true gives false and false gives true.
            this.PropertyNameRadioBtn.IsChecked = !this.fileNameRadioBtn.IsChecked;
            // The property-name list is usable only when the property radio is exactly true.
            this.cusPropNameList.IsEnabled = this.PropertyNameRadioBtn.IsChecked == true;
            // The dictionary is cleared and the list detached first, because the list displays the
            // dictionary's Keys view and is rebuilt from scratch on every repopulate.
            this.uniqueProperties.Clear();
            this.cusPropNameList.ItemsSource = null;
            // With no tree loaded, only the names from PropertiesDialog are offered.
            if (this.ParentWindow.visualTree.Root != null)
            {
                getUniqueCustomProperties(this.ParentWindow.visualTree.Root.VisualNode.Node);
            }

            // Names not found in the tree are added with the String type. A name already found in
            // the tree keeps the type it was found with.
            foreach (string key in PropertiesDialog.PropertyNamesList)
            {
                if (!this.uniqueProperties.ContainsKey(key))
                {
                    this.uniqueProperties.Add(key, TreehouseModel.CustomProperty.PropertyTypes.String);
                }
            }

            this.cusPropNameList.ItemsSource = this.uniqueProperties.Keys;
            // The previously chosen property is reselected if it is still offered. Otherwise the
            // list has no selection.
            if (this.cusPropNameList.Items.Contains(this.parentWindow.Settings.LastSelectedCustomProp.Key))
            {
                this.cusPropNameList.SelectedItem = this.parentWindow.Settings.LastSelectedCustomProp.Key;
            }
            else
            {
                this.cusPropNameList.SelectedIndex = -1;
            }

            // When head-up display buttons are on, these four options stay visible with their
            // values but cannot be changed here.
            bool useHUD = this.parentWindow.Settings.ShowHeadUpDisplayButtons;
            this.UseGroupingCheckBox.IsEnabled = !useHUD;
            this.UseDrawersCheckBox.IsEnabled = !useHUD;
            this.ShowFileImages.IsEnabled = !useHUD;
            this.ShowFileIcons.IsEnabled = !useHUD;
        }

        /// <summary>
        /// Persist options to the application settings
        /// </summary>
        /// <returns>True if the apply was complete</returns>
        private bool ApplyChanges()
        {
            // Drawing import with no search folders is rejected before anything is written, and
            // the false result keeps the OK button from closing the panel.
            if ((this.DrawingLocationPaths.Count == 0) && this.ImportDrawingCheckBox.IsChecked == true)
            {
                MessageBox.Show(Application.Current.FindResource("Under Import Options, you selected to import drawings with models, but did not say where to find the drawings. Either add folder locations or clear the option.").ToString(), Application.Current.FindResource("Treehouse").ToString(), MessageBoxButton.OK);
                return false;
            }

            // update the template locations
            this.parentWindow.Settings.TemplateDirectories.Clear();
            // The stored template list is replaced wholesale with the working copy, so removals
            // take effect as well as additions.
            foreach (string path in this.templateFolderPaths)
            {
                this.parentWindow.Settings.TemplateDirectories.Add(path);
            }

            // Only a changed value updates the tooltips. A null IsChecked compares unequal and is
            // stored as false.
            if (this.parentWindow.Settings.ShowQuickHelp != this.ShowQuickHelp.IsChecked)
            {
                this.parentWindow.Settings.ShowQuickHelp = this.ShowQuickHelp.IsChecked == true;
                this.parentWindow.UpdateToolTips();
            }

            // see if the shared options dialog has changed anything that we will need to refresh the tree to display
            bool refreshTree = false;
            // Grouping, drawers and configuration names change how the tree is built. Each change
            // sets refreshTree so the tree is rebuilt once at the end rather than once per option.
            if (this.parentWindow.Settings.UseLeafGroups != this.UseGroupingCheckBox.IsChecked)
            {
                this.parentWindow.Settings.UseLeafGroups = (bool)this.UseGroupingCheckBox.IsChecked;
                refreshTree = true;
            }
            if (this.parentWindow.Settings.UseDrawingDrawers != this.UseDrawersCheckBox.IsChecked)
            {
                this.parentWindow.Settings.UseDrawingDrawers = (bool)this.UseDrawersCheckBox.IsChecked;
                refreshTree = true;
            }
            // Preview treatment is stored but does not set refreshTree, so no rebuild happens for
            // it here.
            if (this.parentWindow.Settings.TreatPreviewImages != this.TreatPreviewsCheckBox.IsChecked)
            {
                this.parentWindow.Settings.TreatPreviewImages = (bool)this.TreatPreviewsCheckBox.IsChecked;
            }
            if (this.parentWindow.Settings.ShowConfigNames != this.ShowActiveConfigCheckBox.IsChecked)
            {
                this.parentWindow.Settings.ShowConfigNames = (bool)this.ShowActiveConfigCheckBox.IsChecked;
                refreshTree = true;
            }
            if (this.parentWindow.Settings.OpenCreatedDocumentsAfterExport != this.OpenCreatedDocumentsAfterExport.IsChecked)
            {
                this.parentWindow.Settings.OpenCreatedDocumentsAfterExport = (bool)this.OpenCreatedDocumentsAfterExport.IsChecked;
            }

            // Drawing folders are replaced wholesale, the same way as the template directories
            // above.
            this.parentWindow.Settings.DrawingFolderLocations.Clear();
            foreach (string drawignFolder in this.drawingLocationPaths)
            {
                this.parentWindow.Settings.DrawingFolderLocations.Add(drawignFolder);
            }

            if (this.parentWindow.Settings.ImportDrawingsWithModels != this.ImportDrawingCheckBox.IsChecked)
            {
                this.parentWindow.Settings.ImportDrawingsWithModels = (bool)this.ImportDrawingCheckBox.IsChecked;
            }

            // The tree is rebuilt once, after all three layout options have been stored, so the
            // rebuild reads every new value together.
            if (refreshTree)
            {
                this.parentWindow.ResetTreeVisual();
            }

            // The parent is told the new value only when it differs from the stored one.
            if (this.parentWindow.Settings.DisplaySuppressedDocs != this.DisplaySuppressedDocuments.IsChecked)
            {
                this.parentWindow.Settings.DisplaySuppressedDocs = (bool)this.DisplaySuppressedDocuments.IsChecked;
                this.parentWindow.DisplaySuppressedDocuments(this.parentWindow.Settings.DisplaySuppressedDocs);
            }

            if (this.parentWindow.Settings.IncludeFileImagesWhenSavingToExcel != this.IncludeFileImagesWhenSavingToExcel.IsChecked)
            {
                this.parentWindow.Settings.IncludeFileImagesWhenSavingToExcel = (bool)this.IncludeFileImagesWhenSavingToExcel.IsChecked;
            }

            // The image and icon options each refresh the tiles only when their own value changed.
            if (this.ParentWindow.Settings.ShowFileImages != this.ShowFileImages.IsChecked)
            {
                this.parentWindow.Settings.ShowFileImages = (bool)this.ShowFileImages.IsChecked;
                this.parentWindow.ShowFileImagesOnTiles();
            }

            if (this.ParentWindow.Settings.ShowFileIcons != this.ShowFileIcons.IsChecked)
            {
                this.parentWindow.Settings.ShowFileIcons = (bool)this.ShowFileIcons.IsChecked;
                this.parentWindow.ShowFileIconsOnTiles();
            }

            // Both the extension option and the naming mode below end in ChangeTileNames, because
            // both affect the text shown on tiles.
            if (this.ParentWindow.Settings.DisplayFileExtensions != this.DisplayFileExtensions.IsChecked)
            {
                this.ParentWindow.Settings.DisplayFileExtensions = (bool)this.DisplayFileExtensions.IsChecked;
                this.ParentWindow.ChangeTileNames();
            }

            // The condition is true if the naming mode changed or the selected property differs
            // from the stored key. A null SelectedItem casts to null, so it differs from any
            // non-null stored key.
            if (this.parentWindow.Settings.ShowDocumentName != this.fileNameRadioBtn.IsChecked || (string)this.cusPropNameList.SelectedItem != this.parentWindow.Settings.LastSelectedCustomProp.Key)
            {
                string key = this.cusPropNameList.SelectedItem as string;
                // With no selection, or a name missing from the dictionary, the stored property is
                // left as it was, while the naming mode is still updated below.
                if (key != null && this.uniqueProperties.ContainsKey(key)) 
                {
                    TreehouseModel.CustomProperty.PropertyTypes type = this.uniqueProperties[key];
                    this.parentWindow.Settings.LastSelectedCustomProp = new KeyValuePair<string, TreehouseModel.CustomProperty.PropertyTypes>(key, type);
                }

                this.parentWindow.Settings.ShowDocumentName = (bool)this.fileNameRadioBtn.IsChecked;
                this.parentWindow.ChangeTileNames();
            }

            // Settings are persisted once, after all in-memory updates and before the template
            // list and drawing import react to them.
            this.parentWindow.Settings.WriteSettings(string.Empty, string.Empty);
            if (this.templatePathsChanged)
            {
                this.parentWindow.UpdateTemplateList();
            }

            // Changed drawing folders trigger an import only while import is enabled. The flag is
            // cleared either way.
            if (this.drawingLocationPathsChanged && this.parentWindow.Settings.ImportDrawingsWithModels)
            {
                this.parentWindow.ImportDrawings();
            }

            this.drawingLocationPathsChanged = false;

            return true;
        }

        /// <summary>
        /// The panel closes only when ApplyChanges succeeds, so a validation message leaves it open
        /// for correction.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ApplyChanges())
            {
                this.CloseDialog();
            }
        }

        /// <summary>
        /// Nothing is written. Any unapplied list edits are discarded the next time OpenDialog
        /// repopulates the controls.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.CloseDialog();
        }

        /// <summary>
        /// Applies without closing. A validation failure only shows its message.
        /// </summary>
        private void applyButton_Click(object sender, RoutedEventArgs e)
        {
            this.ApplyChanges();
        }

        /// <summary>
        /// Escape closes the panel the same way as Cancel, without applying anything.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.CloseDialog();
            }
        }

        private void AddTemplateLocation_Click(object sender, RoutedEventArgs e)
        {
            // The folder picker is owned by the process main window and starts at the user's
            // Desktop.
            FolderSelectDialog folderDialog = new FolderSelectDialog();
            folderDialog.Description = Application.Current.FindResource("Select folder that contains templates").ToString();
            folderDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            var main = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            if (folderDialog.ShowDialog(main))
            {
                // The chosen path is added with no duplicate check, so the same folder can appear
                // in the list twice.
                this.TemplateFolderPaths.Add(folderDialog.SelectedPath);
                this.Notify("TemplateFolderPaths");
                this.templatePathsChanged = true;
            }
        }

        /// <summary>
        /// Removal walks the selected items from last to first. Removing an item from the source
        /// also removes it from SelectedItems, and going backward keeps the remaining lower indices
        /// valid.
        /// </summary>
        private void RemoveTemplateLocation_Click(object sender, RoutedEventArgs e)
        {
            if (this.templateFoldersListView.SelectedItems.Count < 1)
            {
                return;
            }

            for (int index = this.templateFoldersListView.SelectedItems.Count - 1; index >= 0; index--)
            {
                this.TemplateFolderPaths.Remove((string)this.templateFoldersListView.SelectedItems[index]);
            }

            // The selection is cleared once all selected paths are gone.
            this.templateFoldersListView.SelectedIndex = -1;
            this.Notify("TemplateFolderPaths");
            this.templatePathsChanged = true;
        }

        private void AddDrawingSearchFolder_Click(object sender, RoutedEventArgs e)
        {
            FolderSelectDialog folderDialog = new FolderSelectDialog();
            folderDialog.Description = Application.Current.FindResource("Select folder that contains templates").ToString();
            folderDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            var main = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            if (folderDialog.ShowDialog(main))
            {
                // The chosen path is added with no duplicate check, the same as for template
                // folders.
                this.DrawingLocationPaths.Add(folderDialog.SelectedPath);
                this.Notify("DrawingLocationPaths");
                this.drawingLocationPathsChanged = true;
            }
        }

        private void RemoveDrawingSearchFolder_Click(object sender, RoutedEventArgs e)
        {
            if (this.drawingSerachLocationsListView.SelectedItems.Count < 1)
            {
                return;
            }

            // Walks backward for the same reason as the template removal: each removal shrinks
            // SelectedItems.
            for (int index = this.drawingSerachLocationsListView.SelectedItems.Count - 1; index >= 0; --index)
            {
                this.DrawingLocationPaths.Remove((string)this.drawingSerachLocationsListView.SelectedItems[index]);
            }

            this.drawingSerachLocationsListView.SelectedIndex = -1;
            this.Notify("TemplateFolderPaths");
            this.drawingLocationPathsChanged = true;
        }

        /// <summary>
        /// Set the dialog state to enable showing
        /// </summary>
        public void OpenDialog()
        {
            this.IsOpen = true;
            this.populateSettings();
        }

        /// <summary>
        /// Close the dialog with no changes being applied
        /// </summary>
        private void CloseDialog()
        {
            this.IsOpen = false;
            this.Close();
        }

        /// <summary>
        /// The panel really closes unless ParentWindow.ConfigurationControl.CloseWindow is exactly
        /// false. A null parent or a null ConfigurationControl makes the comparison null, which is
        /// not false, so the close proceeds.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.ParentWindow?.ConfigurationControl?.CloseWindow != false)
            {
                base.OnClosing(e);
            }
            else
            {
                // Cancelling the close and hiding the panel keeps this instance alive, so
                // OpenDialog can show it again.
                e.Cancel = true;
                this.IsOpen = false;
                this.Visibility = Visibility.Hidden;
            }
        }

        private void ImportDrawingsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.enableDrawingImportControls(true);
        }

        private void ImportDrawingsCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.enableDrawingImportControls(false);
        }

        /// <summary>
        /// These four controls are enabled or disabled together, both on load and whenever the
        /// import checkbox is toggled.
        /// </summary>
        private void enableDrawingImportControls(bool bEnable)
        {
            this.SearchInFolderLocationsText.IsEnabled = bEnable;
            this.drawingSerachLocationsListView.IsEnabled = bEnable;
            this.AddDrawingSearchFolder.IsEnabled = bEnable;
            this.RemoveDrawingSearchFolder.IsEnabled = bEnable;
        }

        /// <summary>
        /// Collects property names by recursion through the active configuration's child
        /// components. A document reached through several parents is visited each time, but
        /// ContainsKey keeps the first entry for each name.
        /// </summary>
        private void getUniqueCustomProperties(TreehouseModel.DocumentNode node)
        {
            // The active configuration is looked up before the type check, so the walk continues
            // through any node that has one, even if it adds no properties itself.
            TreehouseModel.Configuration activeConfig = node.GetConfiguration(node.ActiveConfiguration);
            // Only assemblies and parts contribute property names.
            if (node.IsAssembly || node.IsPart)
            {
                foreach (TreehouseModel.CustomProperty prop in node.CustomProperties)
                {
                    if (!this.uniqueProperties.ContainsKey(prop.PropertyName))
                    {
                        this.uniqueProperties.Add(prop.PropertyName, prop.PropertyType);
                    }
                }
            }

            if (activeConfig != null)
            {
                foreach (TreehouseModel.ChildComponent child in activeConfig.ChildComponents())
                {
                    this.getUniqueCustomProperties(child.Document);
                }
            }

        }

        /// <summary>
        /// The two radio buttons are kept mutually exclusive in code, and the property list is
        /// enabled only in property-name mode.
        /// </summary>
        private void FileNameRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            this.PropertyNameRadioBtn.IsChecked = false;
            this.cusPropNameList.IsEnabled = false;
        }

        /// <summary>
        /// Selecting property-name mode clears the file-name radio and makes the property list
        /// usable.
        /// </summary>
        private void PropertyNameRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            this.fileNameRadioBtn.IsChecked = false;
            this.cusPropNameList.IsEnabled = true;
        }
    }
}
