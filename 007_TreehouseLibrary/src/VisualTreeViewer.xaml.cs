/*
 * Hosts the document-tree workspace. It loads the language resources and dialogs, keeps the tile
 * selection, and positions the visual tree inside a scroll viewer through zoom, pan, fit and focus
 * calculations. It also handles drag-and-drop of templates and files, and runs the new, open,
 * save, import and export steps for the tree. Calls must come in a set order: the constructor,
 * then InitializeTreehouseWindowPre (the only place `settings` is assigned, so `Settings` is null
 * before it), then the template lists, then InitializeTreehouseWindowPost, which starts an empty
 * document and binds the commands. Opening, importing and exporting run off the UI thread and
 * report back through dispatcher callbacks, with the wait display turning off interaction until
 * they finish. Most tree operations share one recursive shape: a ParentSubTree recurses into its
 * SubTrees and a VisualLeafGroup loops over its Leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Runtime.Serialization.Formatters.Binary;
using TreehouseModel;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Diagnostics;
using TreehouseObjectLib;
using System.Windows.Interop;
using System.Windows.Threading;
using TreehouseExcelExporter;
using Forms = System.Windows.Forms;

namespace TreehouseLibrary
{
    public partial class VisualTreeViewer : UserControl, INotifyPropertyChanged, ITreehouseClient
    {
        /// <summary>
        /// Path of the open .asmtree file. The empty string means the document is untitled, which
        /// makes SaveStructure show a save dialog instead of writing in place.
        /// </summary>
        private string openFile = "";
        private bool navigatorOpen = true;
        /// <summary>
        /// Initial value returned by the VisualTreeViewerBackgroundColor getter. Only that
        /// property's setter paints a brush onto outerGrid.
        /// </summary>
        private Color visualTreeViewerBackgroundColor = Color.FromRgb(215,215,215);
        /// <summary>
        /// Quick-help bubbles appear while settings.NumberOfApplicationRuns is below this value.
        /// For example, a stored count of 3 still shows them, while 4 does not.
        /// </summary>
        private const int ShowBubblesForNRuns = 4;
        /// <summary>
        /// In-process cut/copy store that maps each tile to an instance count. CutCmdExecuted and
        /// CopyCmdExecuted refill it, and PasteCmdExecuted replays every entry into every selected
        /// destination.
        /// </summary>
        private Dictionary<VisualTreeNode, long> clipboard = new Dictionary<VisualTreeNode, long>();
        private string mouseLocation = "0,0";

        public static string Resource_lang;
        private PropertiesDialog propertiesDialog;
        private AppSettings settings;
        private DocumentTemplateList templates;
        /// <summary>
        /// StartPan records the mouse point and the scroll offsets at the start of a pan. Pan then
        /// scrolls by the mouse's distance from that point, so offsets never accumulate rounding
        /// from intermediate moves.
        /// </summary>
        private Point panStartPoint;
        private Point panStartScrollViewerOffset;
        /// <summary>
        /// The corners of the rubber-band rectangle in this control's coordinates. The start is set
        /// on mouse down and the end on every move and on release while capturingZoomArea is true.
        /// </summary>
        private Point zoomStartPoint;
        private Point zoomEndPoint;
        private bool capturingZoomArea;
        /// <summary>
        /// Set once a captured background drag moves more than 5 px. On release, a click that never
        /// moved that far clears the selection instead of counting as a pan.
        /// </summary>
        private bool mouseMoved;
        private bool legendVisible;
        /// <summary>
        /// Set when FitView is called before the tree or this control has a size.
        /// visualTree_SizeChanged then runs FitView once the tree is measured.
        /// </summary>
        private bool fitOnNextSizeChange;
        private bool shiftDown;
        /// <summary>
        /// Guards ShowProperties against opening a second properties dialog while one is shown.
        /// HideProperties resets it.
        /// </summary>
        private bool propertiesOpen;
        private bool firstDrawerClicked;
        private bool interactionDisabled;
        /// <summary>
        /// Set on list-box mouse down. It lets the next move with a selected template begin a drag,
        /// and is cleared after the drag or on mouse up.
        /// </summary>
        private bool dragging;
        /// <summary>
        /// Accumulator shared by the recursive visual searches. GetVisuals replaces it on each call
        /// and returns it, so a caller that keeps the list must copy it before calling GetVisuals
        /// again.
        /// </summary>
        private List<VisualTreeNode> _foundVisuals;
        /// <summary>
        /// SetFocusNode records a tile and where its top-left sat in the viewport.
        /// MaintainFocusOnNode later scrolls the tile back to that point once, then forgets it.
        /// </summary>
        private VisualTreeNode focusNode;
        private Point focusPoint;
        private Visibility visualTreeViewerControlsVisibility;
        private Visibility visualTreeViewerNavigatorVisibility;
        private Visibility mouseLocationVisibility;
        private OptionsControl optionsDialog;
        private ConfigurationControl configurationControl;
        public bool closeAllWindows;
        private NavigatorController navigatorController;

        #region ExportCommand
        /// <summary>
        /// Error text written by the export worker and shown by ExportThreadDone whenever it is not
        /// empty. Being static, it is shared by every viewer instance.
        /// </summary>
        private static string ExportMessage = "";
        /// <summary>
        /// Language folder name chosen by InitLang, such as "german". It is set before the
        /// dictionary load is attempted, so TreehouseHelpFile follows the requested language even
        /// when that load fails.
        /// </summary>
        private static string _resource_lang;
        /// <summary>
        /// Copy cursor loaded once from the embedded resource by CopyCursor, then shared by all
        /// instances.
        /// </summary>
        private static Cursor copyCur = null;
        /// <summary>
        /// Routed export command created in the static constructor with Ctrl+E as its gesture.
        /// InitializeTreehouseWindowPost binds it to ExportCommandHandler.
        /// </summary>
        public static RoutedUICommand ExportCommand;
        /// <summary>
        /// Everything the export worker needs, packed into one object because
        /// BackgroundWorker.RunWorkerAsync passes a single argument.
        /// </summary>
        private class ExportArguments
        {
            public string path;
            public DocumentNode root;
            public bool doBackup;
            public TreehouseModel.HashSet<DocumentNode> nodesToBackup;
            public string backupPath;
            public ExportArguments(string path, DocumentNode root, bool doBackup, TreehouseModel.HashSet<DocumentNode> nodesToBackup, string backupPath)
            {
                this.path = path;
                this.root = root;
                this.doBackup = doBackup;
                this.nodesToBackup = nodesToBackup;
                this.backupPath = backupPath;
            }
        }
        /// <summary>
        /// Records, for one node, why the export needs a user decision: its target file already
        /// exists, or its template file is gone from disk.
        /// </summary>
        private class ExportConflict
        {
            public DocumentNode node;
            public bool fileExists;
            public bool templateMissing;
            public ExportConflict(DocumentNode node)
            {
                this.node = node;
            }
        }
        #endregion

        /// <summary>
        /// Builds the export command once per type, so every instance shares the same command
        /// object and gesture.
        /// </summary>
        static VisualTreeViewer()
        {
            InputGestureCollection exportGestures = new InputGestureCollection();
            exportGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));
            ExportCommand = new RoutedUICommand("Export", "Export", typeof(VisualTreeViewer), exportGestures);
        }

        /// <summary>
        /// The order matters. Resources and the language dictionary are merged before
        /// InitializeComponent so XAML resource lookups find the strings, and the
        /// NavigatorController is built only after InitializeComponent has created the named
        /// canvas, tree and scroll viewer.
        /// </summary>
        public VisualTreeViewer()
        {
            try
            {
                AppResources.EnsureApplicationResources();
                InitLang();

                // Publishes this viewer as the global client before anything else is created.
                TreehouseClient.Client = this;
                InitializeComponent();
                // Hands the navigator the canvas, the tree and the scroll viewer it mirrors;
                // UpdateNavigator later delegates to it.
                navigatorController = new NavigatorController(navigatorCanvas, visualTree, this, ScrollViewer);
                AssemblyBubble.ParentWindow = this;
                NextStepBubble.ParentWindow = this;

                this.visualTree.Loaded += new RoutedEventHandler(ViewTreeLoaded);
                this.visualTree.ViewTreeUpdated += new EventHandler(ViewTreeUpdated);
                this.visualTree.SizeChanged += new SizeChangedEventHandler(visualTree_SizeChanged);

                propertiesDialog = new PropertiesDialog();
                propertiesDialog.ParentView = this;

                configurationControl = new ConfigurationControl(this);

                optionsDialog = new OptionsControl();

                propertiesDialog.DialogClosed += new EventHandler(PropertiesDialogClosed);

                visualTree.ParentView = this;

                Focusable = true;
                this.AllowDrop = true;
                this.Drop += new System.Windows.DragEventHandler(DropNode);
                this.DragEnter += new System.Windows.DragEventHandler(DragEnterWorkspace);
                this.FocusVisualStyle = null;
                outerGrid.DataContext = this;
                this.SizeChanged += this.configurationControl.ParentSizeChanged;

                // Registers this UI thread's dispatcher and UpdateWaitDisplayWithSubMessage.
                // Progress messages from background document I/O then reach the wait display's sub
                // message, and SendStatusUpdate during export uses the same channel.
                TreehouseFileInterface.SolidWorksIOHelper.SetDispatcherAndDelegateForIOUpdates(
                    Dispatcher.FromThread(Thread.CurrentThread),
                    new TreehouseFileInterface.SolidWorksIOHelper.DocumentIOStatusUpdateDelegateType(this.UpdateWaitDisplayWithSubMessage)
                );
            }
            catch (Exception) { }

        }

        #region Initialization
        /// <summary>
        /// Must run before anything reads Settings, because this is the only place `settings` is
        /// assigned. It also counts this run, which drives when the quick-help bubbles stop
        /// appearing.
        /// </summary>
        public void InitializeTreehouseWindowPre()
        {
            settings = AppSettings.ReadSettings();
            settings.NumberOfApplicationRuns = settings.NumberOfApplicationRuns + 1;
            this.TemplatePicker.ParentWindow = this;
        }

        /// <summary>
        /// Fills the shared dropdown lists of the properties dialog. It first tries properties.txt
        /// under the common application data language folder, then the same relative path under the
        /// install home. The static lists are appended to, not replaced.
        /// </summary>
        public void InitializeLists()
        {
            string line;
            string propertiesFile = string.Empty;
            try
            {
                // Resource_lang selects the language subfolder, so InitLang must have succeeded
                // first for the path to name a real folder.
                propertiesFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\SolidWorks\\SOLIDWORKS 2026\\lang\\" + Resource_lang + "\\properties.txt";
                if (!File.Exists(propertiesFile))
                    propertiesFile = TreehouseFileInterface.SolidWorksPath.SolidWorksHome + "\\lang\\" + Resource_lang + "\\properties.txt";
            }
            catch { }

            // If neither path exists, no property names are loaded, but the remaining lists are
            // still filled.
            if (File.Exists(propertiesFile))
            {
                StreamReader reader = new StreamReader(propertiesFile);
                while ((line = reader.ReadLine()) != null)
                {
                    PropertiesDialog.PropertyNamesList.Add(line);
                }
                // The loop runs for i = 0, 1, 2 and 3, removing the last four lines read. For
                // example, a file of 10 lines leaves 6 names.
                for (int i = 0; i <= 3; i++)
                {
                    PropertiesDialog.PropertyNamesList.RemoveAt(PropertiesDialog.PropertyNamesList.Count - 1);
                }
            }

            // These two values are literal English strings, unlike the type names below, which
            // come from the language dictionary.
            PropertiesDialog.YesNo.Add("Yes");
            PropertiesDialog.YesNo.Add("No");

            // The resource keys are the English texts, and FindResource resolves them through the
            // merged language dictionary, so the list shows translated names.
            PropertiesDialog.TypesList.Add(FindResource("Text").ToString());
            PropertiesDialog.TypesList.Add(FindResource("Date").ToString());
            PropertiesDialog.TypesList.Add(FindResource("Number").ToString());
            PropertiesDialog.TypesList.Add(FindResource("Yes or No").ToString());

            // The "Cost - " prefix itself is not localized. Only the part after it comes from the
            // dictionary.
            string costPrefix = "Cost - ";
            PropertiesDialog.TextExpressionList.Add(FindResource("Material").ToString());
            PropertiesDialog.TextExpressionList.Add(FindResource("Mass").ToString());
            PropertiesDialog.TextExpressionList.Add(FindResource("Flattened Mass").ToString());
            PropertiesDialog.TextExpressionList.Add(FindResource("Density").ToString());
            PropertiesDialog.TextExpressionList.Add(FindResource("Volume").ToString());
            PropertiesDialog.TextExpressionList.Add(FindResource("Surface Area").ToString());
            PropertiesDialog.TextExpressionList.Add(costPrefix + FindResource("Total Cost").ToString());
            PropertiesDialog.TextExpressionList.Add(costPrefix + FindResource("Material Cost").ToString());
            PropertiesDialog.TextExpressionList.Add(costPrefix + FindResource("Manufacturing Cost").ToString());
            PropertiesDialog.TextExpressionList.Add(costPrefix + FindResource("Material Name").ToString());
            PropertiesDialog.TextExpressionList.Add(costPrefix + FindResource("Template Name").ToString());
            PropertiesDialog.TextExpressionList.Add(costPrefix + FindResource("Stock Type").ToString());
            PropertiesDialog.TextExpressionList.Add(costPrefix + FindResource("Stock Size").ToString());
            PropertiesDialog.TextExpressionList.Add(costPrefix + FindResource("Cost Calculation Time").ToString());
            PropertiesDialog.TextExpressionList.Add(FindResource("Center of Mass X").ToString());
            PropertiesDialog.TextExpressionList.Add(FindResource("Center of Mass Y").ToString());
            PropertiesDialog.TextExpressionList.Add(FindResource("Center of Mass Z").ToString());
            // The inertia and moment names from here on are fixed symbols added without any
            // lookup.
            PropertiesDialog.TextExpressionList.Add("Ix");
            PropertiesDialog.TextExpressionList.Add("Iy");
            PropertiesDialog.TextExpressionList.Add("Iz");
            PropertiesDialog.TextExpressionList.Add("Px");
            PropertiesDialog.TextExpressionList.Add("Py");
            PropertiesDialog.TextExpressionList.Add("Pz");
            PropertiesDialog.TextExpressionList.Add("Lxx");
            PropertiesDialog.TextExpressionList.Add("Lxy");
            PropertiesDialog.TextExpressionList.Add("Lxz");
            PropertiesDialog.TextExpressionList.Add("Lyx");
            PropertiesDialog.TextExpressionList.Add("Lyy");
            PropertiesDialog.TextExpressionList.Add("Lyz");
            PropertiesDialog.TextExpressionList.Add("Lzx");
            PropertiesDialog.TextExpressionList.Add("Lzy");
            PropertiesDialog.TextExpressionList.Add("Lzz");
        }

        /// <summary>
        /// Requires `settings` and the template picker's lists to be filled. Failures anywhere in
        /// the block are caught, so a later step is skipped if an earlier one throws.
        /// </summary>
        public void InitializeTreehouseWindowPost()
        {
            try
            {
                this.Toolbar.ClientInterface = ClientInterface;
                visualTree.ParentView = this;
                textBlock1.Opacity = 0;

                // The assembly bubble needs three things together: quick help enabled, at least
                // one assembly template, and fewer runs than ShowBubblesForNRuns.
                if (settings.ShowQuickHelp && this.TemplatePicker.AssemblyTemplates.Count > 0 && settings.NumberOfApplicationRuns < ShowBubblesForNRuns)
                {
                    AssemblyBubble.Visibility = Visibility.Visible;
                }

                // With nothing loaded, TreeChangedSinceSave is false, so StartNewDocument proceeds
                // without asking to save.
                StartNewDocument();
                this.Toolbar.ParentWindow = this;

                // Each standard command gets its own binding on this control. The gestures
                // therefore work only while focus is inside the viewer.
                CommandBinding saveBinding = new CommandBinding(ApplicationCommands.Save);
                saveBinding.Executed += new ExecutedRoutedEventHandler(SaveCommandHandler);
                this.CommandBindings.Add(saveBinding);

                CommandBinding newBinding = new CommandBinding(ApplicationCommands.New);
                newBinding.Executed += new ExecutedRoutedEventHandler(NewCommandHandler);
                this.CommandBindings.Add(newBinding);

                CommandBinding openBinding = new CommandBinding(ApplicationCommands.Open);
                openBinding.Executed += new ExecutedRoutedEventHandler(OpenCommandHandler);
                this.CommandBindings.Add(openBinding);

                CommandBinding exportBinding = new CommandBinding(ExportCommand);
                exportBinding.Executed += new ExecutedRoutedEventHandler(ExportCommandHandler);
                this.CommandBindings.Add(exportBinding);

                CommandBinding printBinding = new CommandBinding(ApplicationCommands.Print);
                printBinding.Executed += new ExecutedRoutedEventHandler(PrintCommandHandler);
                this.CommandBindings.Add(printBinding);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Walks every configured template directory and all of its subdirectories breadth-first,
        /// using a queue. It reads the properties of every part, assembly and drawing template it
        /// finds and replaces the picker's template list with the result.
        /// </summary>
        public void UpdateTemplateList()
        {
            templates = new DocumentTemplateList();
            List<string> templateDirectories = settings.TemplateDirectories;
            // Seeded from settings in their listed order. Subfolders are appended as they are
            // found, so shallower folders are finished before deeper ones.
            Queue<string> directories = new Queue<string>();
            foreach (string directory in templateDirectories)
            {
                directories.Enqueue(directory);
            }

            while (directories.Count > 0)
            {
                string directory = directories.Dequeue();
                // Missing folders, for example a removed network path, are skipped silently.
                if (!Directory.Exists(directory))
                    continue;

                string[] subDirectories = null;
                try
                {
                    // A folder whose subfolders cannot be listed is skipped entirely, including
                    // its own files.
                    subDirectories = Directory.GetDirectories(directory);
                }
                catch (Exception)
                {
                    continue;
                }
                // Subfolders are queued before the files are read, so they are still visited if
                // GetFiles fails for this folder.
                foreach (string subDirectory in subDirectories)
                {
                    directories.Enqueue(subDirectory);
                }

                string[] files = null;
                try
                {
                    files = Directory.GetFiles(directory);
                }
                catch (Exception)
                {
                    continue;
                }

                foreach (string file in files)
                {
                    // The extension is lowercased, so ".PRTDOT" and ".prtdot" both count as
                    // templates.
                    string ext = Path.GetExtension(file).ToLower();
                    if (ext == ".prtdot" || ext == ".asmdot" || ext == ".drwdot")
                    {
                        List<UnparsedCustomProperty> customProperties = null;
                        SWDefaultProperties defaultProperties = null;
                        try
                        {
                            // A template whose properties cannot be read is reported with a
                            // message box and left out, and the scan continues with the next file.
                            customProperties = TreehouseFileInterface.SWPropertiesGetter.GetDocumentCustomProperties(file, Settings);
                            defaultProperties = TreehouseFileInterface.SWPropertiesGetter.GetDocumentDefaultProperties(file, Settings);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            continue;
                        }

                        bool alreadyListed = false;
                        // Duplicates are detected by an exact path string comparison. The same
                        // folder listed twice in settings therefore adds each template once, but
                        // the same file reached through differently spelled paths is added twice.
                        foreach (DocumentTemplate template in templates)
                        {
                            if (template.TemplatePath == file)
                            {
                                alreadyListed = true;
                                break;
                            }
                        }
                        if (!alreadyListed)
                        {
                            templates.Add(new DocumentTemplate(file, customProperties, defaultProperties));
                        }
                    }
                }
            }

            this.TemplatePicker.SetTemplates(templates);
        }

        /// <summary>
        /// The missing-directories message takes priority and returns, so the no-templates message
        /// only appears when at least one directory is configured.
        /// </summary>
        private void templatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            bool templatesFound = this.TemplatePicker.PartTemplates.Count > 0 || this.TemplatePicker.AssemblyTemplates.Count > 0 || this.TemplatePicker.PartTemplates.Count > 0;
            if (settings.TemplateDirectories.Count == 0)
            {
                MessageBox.Show(FindResource("No template directories were found. Please ensure SOLIDWORKS is installed and has run at least once. To specify template directories manually, go to Treehouse Options.").ToString(), FindResource("Templates not found").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (!templatesFound)
            {
                MessageBox.Show(FindResource("No templates were found in the template directories specified. Please make sure a directory that contains SOLIDWORKS templates is specified in the Treehouse settings dialog.").ToString(), FindResource("Templates not found").ToString(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Sets the shutdown flags before closing the three windows, so their close handlers can
        /// see the flags already set.
        /// </summary>
        public void CloseAllWindows()
        {
            closeAllWindows = true;
            configurationControl.CloseWindow = true;
            optionsDialog.Close();
            propertiesDialog.Close();
            configurationControl.Close();
        }
        #endregion

        #region Language
        /// <summary>
        /// Short language code set by the host before InitLang runs. An empty value selects
        /// English.
        /// </summary>
        private static string languageCode = "";
        public static string LanguageCode
        {
            get { return languageCode; }
            set { languageCode = value; }
        }

        /// <summary>
        /// Maps the short code to a resource folder and a culture, applies the culture to the
        /// calling thread, and merges that language's string dictionary into both this control and
        /// the application. An unrecognized or empty code keeps English with en-US. Returns false
        /// only when a dictionary could not be loaded.
        /// </summary>
        public bool InitLang()
        {
            string cultureStr = "en-US";
            _resource_lang = "english";

            if (!string.IsNullOrEmpty(LanguageCode))
            {
                // Case-insensitive match. For example, "D" and "d" both select german with de-DE.
                switch (LanguageCode.ToLower())
                {
                    case "gb":
                        cultureStr = "en-US";
                        _resource_lang = "english";
                        break;
                    case "j":
                        _resource_lang = "japanese";
                        cultureStr = "ja-JP";
                        break;
                    case "f":
                        _resource_lang = "french";
                        cultureStr = "fr-FR";
                        break;
                    case "pl":
                        _resource_lang = "polish";
                        cultureStr = "pl-PL";
                        break;
                    case "cs":
                        _resource_lang = "czech";
                        cultureStr = "cs-CZ";
                        break;
                    case "d":
                        _resource_lang = "german";
                        cultureStr = "de-DE";
                        break;
                    case "e":
                        _resource_lang = "spanish";
                        cultureStr = "es-ES";
                        break;
                    case "i":
                        _resource_lang = "italian";
                        cultureStr = "it-IT";
                        break;
                    case "ru":
                        _resource_lang = "russian";
                        cultureStr = "ru-RU";
                        break;
                    case "zhs":
                        _resource_lang = "chinese-simplified";
                        cultureStr = "zh-CN";
                        break;
                    case "zht":
                        _resource_lang = "chinese";
                        cultureStr = "zh-TW";
                        break;
                    case "ko":
                        _resource_lang = "korean";
                        cultureStr = "ko-KR";
                        break;
                    case "ptb":
                        _resource_lang = "portuguese-brazilian";
                        cultureStr = "pt-BR";
                        break;
                    case "tr":
                        _resource_lang = "turkish";
                        cultureStr = "tr-TR";
                        break;
                }                
            }

            // Only the calling thread's cultures change, so work on other threads keeps its own
            // culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(cultureStr);
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // The dictionary path is built from the folder name, so each language folder must
                // contain TreehouseStringDictionary.xaml.
                ResourceDictionary resources = new ResourceDictionary();
                resources.Source = new Uri("/TreehouseLibrary;component/lang/" + _resource_lang + "/TreehouseStringDictionary.xaml",
                    UriKind.RelativeOrAbsolute);
                this.Resources.MergedDictionaries.Add(resources);
                // Merging at application level as well lets windows outside this control's tree
                // resolve the same string keys.
                Application.Current.Resources.MergedDictionaries.Add(resources);
            }
            catch (IOException) when (_resource_lang != "english")
            {
                // A language without its own dictionary gets the English strings.
                ResourceDictionary english = new ResourceDictionary { Source = new Uri("/TreehouseLibrary;component/lang/english/TreehouseStringDictionary.xaml", UriKind.RelativeOrAbsolute) };
                this.Resources.MergedDictionaries.Add(english);
                Application.Current.Resources.MergedDictionaries.Add(english);
            }
            catch (Exception)
            {
                return false;
            }
            // Reached after either a successful load or the English fallback. In the fallback case
            // Resource_lang still holds the requested language, such as "french", and
            // InitializeLists looks for properties.txt in that folder.
            Resource_lang = _resource_lang;
            return true;
        }
        #endregion

        #region Common Highlight/Unhighlight methods
        /// <summary>
        /// Only the first level of subtrees under the root is touched. Each is collapsed when the
        /// client asks for top level only, and expanded otherwise.
        /// </summary>
        internal void ShowTopLevel()
        {
            ParentSubTree root = this.VisualTree.Root;
            if (root != null)
            {
                foreach (ComponentTree ct in root.SubTrees)
                {
                    ct.tree.Collapsed = ClientInterface.TopLevelOnly;
                }
            }
        }        
        /// <summary>
        /// Marks every tile in the tree as selected, including the drawing tiles in every drawing
        /// drawer.
        /// </summary>
        internal void SelectAllTiles()
        {
            TravelTreeToSelectAllTiles(this.VisualTree.Root);
        }

        /// <summary>
        /// A parent subtree selects its own tile and its drawings, then recurses into each child
        /// subtree. A leaf group selects each leaf and its drawings and stops there.
        /// </summary>
        private void TravelTreeToSelectAllTiles(VisualSubTree curTree)
        {
            if (curTree == null)
                return;

            //if the current tree is a parent subtree it has children that we need to explore
            ParentSubTree pst = curTree as ParentSubTree;

            //leaf subtrees may have children that we need to iterate and also don't have children so we don't check for their existence
            VisualLeafGroup lst = curTree as VisualLeafGroup;

            //if this subtree has children
            if (pst != null)
            {
                // Setting Selected drives the tile's look, while AddNodeToSelection adds it to the
                // set. Both are needed, because AddNodeToSelection does not change the flag.
                pst.VisualNode.Selected = true;
                this.AddNodeToSelection(pst.VisualNode);

                //if the node has drawings - select the associated drawings
                DrawingDrawer drawingDrawer = pst.VisualNode.DrawingDrawer;
                if (drawingDrawer != null)
                {
                    foreach (var kvp in drawingDrawer.Drawings)
                    {
                        VisualTreeNode drawingNode = kvp.Value;
                        drawingNode.Selected = true;
                        this.AddNodeToSelection(drawingNode);
                    }
                }

                foreach (ComponentTree ct in pst.SubTrees)
                {
                    this.TravelTreeToSelectAllTiles(ct.tree);
                }
            }
            else if (lst != null)
            {
                foreach (VisualTreeNode vt in lst.Leaves)
                {
                    vt.Selected = true;
                    this.AddNodeToSelection(vt);

                    if (vt.DrawingDrawer != null)
                    {
                        foreach (var kvp in vt.DrawingDrawer.Drawings)
                        {
                            VisualTreeNode drawingNode = kvp.Value;
                            drawingNode.Selected = true;
                            this.AddNodeToSelection(drawingNode);
                        }
                    }
                }
            }
        }
        #endregion

        #region Reload all images

        /// <summary>
        /// Refreshes the icon and preview image shown on each main tile after the shared node
        /// images were rebuilt at a new zoom. Tiles inside drawing drawers are not visited by this
        /// walk.
        /// </summary>
        internal void ReLoadAllImages()
        {
            TravelTreeToReLoadImages(this.VisualTree.Root);
        }

        /// <summary>
        /// A null subtree casts to null for both types, so the walk simply does nothing for it.
        /// </summary>
        private void TravelTreeToReLoadImages(VisualSubTree curTree)
        {
            //leaf subtrees have children that we need to iterate 
            VisualLeafGroup lst = curTree as VisualLeafGroup;
            //if the current tree is a parent subtree it has children that we need to explore
            ParentSubTree pst = curTree as ParentSubTree;

            //if this subtree has children
            if (pst != null)
            {
                ReLoadImages(pst.VisualNode);

                //explore the subtree
                foreach (ComponentTree ct in pst.SubTrees)
                {
                    this.TravelTreeToReLoadImages(ct.tree);
                }
            }
            else if (lst != null)
            {
                foreach (VisualTreeNode vt in lst.Leaves)
                {
                    ReLoadImages(vt);
                }

            }
        }

        /// <summary>
        /// Looks inside the tile's control template for FirstInstanceGrid and sets the named image
        /// elements there. NodeIcon is updated even when that grid cannot be found, but then
        /// nothing on screen changes.
        /// </summary>
        private void ReLoadImages(VisualTreeNode vtn)
        {
            Grid vtnFromTemplate = vtn.Template.FindName("FirstInstanceGrid", vtn) as Grid;

            if (Settings.ShowFileIcons)
            {
                // Icons are taken only from the client's GetNodeIconImage delegate. Without it,
                // the current icon stays.
                if (this.ClientInterface?.GetNodeIconImage != null)
                {
                    //resolve the new image to use
                    vtn.NodeIcon = this.ClientInterface.GetNodeIconImage(vtn.Node);

                    //we have to find the controls inside the template that display the current images and set the new image
                    ImageDrawing id = vtnFromTemplate?.FindName("NodeIconImage") as ImageDrawing;
                    if (id != null)
                        id.ImageSource = vtn.NodeIcon;
                }
            }

            // The preview bitmap comes straight from the document node, so it reflects whatever
            // InitializeNodeImages produced for the current zoom.
            if (Settings.ShowFileImages)
            {
                Image imgControl = vtnFromTemplate?.FindName("PreviewImageDrawing") as Image;
                if (imgControl != null)
                    imgControl.Source = vtn.Node.PreviewImage;
            }
        }

        #endregion

        #region BuildNodePath
        /// <summary>
        /// Gives every node a slash-separated path used as its identity by GetVisuals, then lets
        /// the client rebuild its list view from the root unless a tree refresh is in progress.
        /// </summary>
        internal void BuildNodePaths()
        {
            // Starting from "/" makes the root path "//" plus its name. For example, root "Top"
            // gets "//Top", and its child "A" gets "//Top/A".
            TravelTreeToBuildNodePaths(this.VisualTree.Root, "/");
            if (ClientInterface?.InitializeListView != null && !ClientInterface.InRefreshTree)
                ClientInterface.InitializeListView(this.VisualTree.Root.VisualNode.Node);
        }

        /// <summary>
        /// Parents overwrite their path on every run. Leaves keep every distinct path they are
        /// reached by, joined with " : ", because one document can appear under several assemblies.
        /// </summary>
        private void TravelTreeToBuildNodePaths(VisualSubTree curTree, string path)
        {
            //leaf subtrees have children that we need to iterate 
            VisualLeafGroup lst = curTree as VisualLeafGroup;

            //if the current tree is a parent subtree it has children that we need to explore
            ParentSubTree pst = curTree as ParentSubTree;

            //if this subtree has children
            if (pst != null)
            {
                // Children are built from this freshly set path, so a renamed parent passes the
                // new name down on the next run.
                pst.VisualNode.Node.NodePath = path + "/" + pst.VisualNode.Node.Name;

                //if the node has drawings - build the paths of the associated drawings
                BuildDrawingNodePath(pst.VisualNode.DrawingDrawer, pst.VisualNode.Node.NodePath);

                //explore the subtree
                foreach (ComponentTree ct in pst.SubTrees)
                {
                    this.TravelTreeToBuildNodePaths(ct.tree, pst.VisualNode.Node.NodePath);
                }
            }
            else if (lst != null)
            {
                foreach (VisualTreeNode vt in lst.Leaves)
                {
                    string vtPath = path + "/" + vt.Node.Name;
                    // This check keeps a rerun from appending a path that is already there. For
                    // example, a leaf "Bolt" reached from "//Top/A" and "//Top/B" ends with
                    // "//Top/A/Bolt : //Top/B/Bolt".
                    if (vt.Node.NodePath == null || !vt.Node.NodePath.Contains(vtPath))
                    {
                        if (string.IsNullOrWhiteSpace(vt.Node.NodePath))
                        {
                            vt.Node.NodePath = vtPath;
                        }
                        else
                        {
                            // The appended part is the same path + "/" + name value that was just
                            // tested.
                            vt.Node.NodePath = vt.Node.NodePath + " : " + path + "/" + vt.Node.Name;
                        }
                    }

                    //if the node has drawings - build the paths of the associated drawings
                    BuildDrawingNodePath(vt.DrawingDrawer, vt.Node.NodePath);
                }
            }
        }

        /// <summary>
        /// Applies the leaf rule to each drawing in a drawer. Its path is its owner's path plus its
        /// own name, appended with " : " when it already holds another path.
        /// </summary>
        private void BuildDrawingNodePath(DrawingDrawer drawingDrawer, string path)
        {
            if (drawingDrawer != null)
            {
                foreach (var kvp in drawingDrawer.Drawings)
                {
                    string drawingPath = path + "/" + kvp.Value.Node.Name;
                    if (kvp.Value.Node.NodePath == null || !kvp.Value.Node.NodePath.Contains(drawingPath))
                    {
                        if (string.IsNullOrWhiteSpace(kvp.Value.Node.NodePath))
                        {
                            kvp.Value.Node.NodePath = drawingPath;
                        }
                        else
                        {
                            kvp.Value.Node.NodePath = kvp.Value.Node.NodePath + " : " + path + "/" + kvp.Value.Node.Name;
                        }
                    }
                }
            }
        }
        #endregion

        #region Common Highlight/Unhighlight with Node Path methods        
        /// <summary>
        /// Finds the tiles whose NodePath equals this node's. It depends on BuildNodePaths having
        /// run, and the returned list is the shared field.
        /// </summary>
        internal List<VisualTreeNode> GetVisuals(DocumentNode node)
        {
            _foundVisuals = new List<VisualTreeNode>();

            TravelTreeToFindVisuals(this.VisualTree.Root, node);
            return _foundVisuals;
        }
               
        /// <summary>
        /// Search by document node, also checking drawings. A matching parent, or a matching
        /// drawing under it, ends that branch. Otherwise the walk descends only when the target
        /// path contains this parent's path, which skips branches that cannot hold it.
        /// </summary>
        private void TravelTreeToFindVisuals(VisualSubTree curTree, DocumentNode node)
        {
            //leaf subtrees have children that we need to iterate 
            VisualLeafGroup lst = curTree as VisualLeafGroup;

            //if the current tree is a parent subtree it has children that we need to explore
            ParentSubTree pst = curTree as ParentSubTree;

            //if this subtree has children
            if (pst != null)
            {
                // For a leaf that accumulated several " : " joined paths, equality needs the whole
                // joined string to match.
                if (pst.VisualNode.Node.NodePath.Equals(node.NodePath))
                {
                    _foundVisuals.Add(pst.VisualNode);
                    return;
                }

                //if the node has drawings - look for the node among the associated drawings
                VisualTreeNode  drawingNode = FindDrawingNode(pst.VisualNode.DrawingDrawer, node);
                if (drawingNode != null)
                {
                    _foundVisuals.Add(drawingNode);                    
                    return;
                }

                // Containment is a substring test. "//Top/A/Bolt" contains "//Top/A", so the walk
                // enters A's subtrees.
                if (node.NodePath.Contains(pst.VisualNode.Node.NodePath))
                {
                    //explore the subtree
                    foreach (ComponentTree ct in pst.SubTrees)
                    {
                        this.TravelTreeToFindVisuals(ct.tree, node);
                    }
                }
            }
            else if (lst != null)
            {
                foreach (VisualTreeNode vt in lst.Leaves)
                {
                    // Several leaves in one group may match and are all added.
                    if (vt.Node.NodePath.Equals(node.NodePath))
                    {
                        _foundVisuals.Add(vt);
                    }

                    // A drawing match returns at once, so leaves after it in this group are not
                    // examined.
                    VisualTreeNode drawingNode = FindDrawingNode(vt.DrawingDrawer, node);
                    if (drawingNode != null)
                    {
                        _foundVisuals.Add(drawingNode);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The same search as the node overload, but keyed by a path string and without looking
        /// into drawing drawers.
        /// </summary>
        public List<VisualTreeNode> GetVisuals(string nodePath)
        {
            _foundVisuals = new List<VisualTreeNode>();

            TravelTreeToFindVisuals(this.VisualTree.Root, nodePath);
            return _foundVisuals;
        }

        /// <summary>
        /// Prunes with the same substring test as the node overload. The first matching parent ends
        /// its branch, while leaves add every equal path.
        /// </summary>
        private void TravelTreeToFindVisuals(VisualSubTree curTree, string nodePath)
        {
            //leaf subtrees have children that we need to iterate 
            VisualLeafGroup lst = curTree as VisualLeafGroup;

            //if the current tree is a parent subtree it has children that we need to explore
            ParentSubTree pst = curTree as ParentSubTree;

            //if this subtree has children
            if (pst != null)
            {
                if (pst.VisualNode.Node.NodePath.Equals(nodePath))
                {
                    _foundVisuals.Add(pst.VisualNode);
                    return;
                }

                if (nodePath.Contains(pst.VisualNode.Node.NodePath))
                {
                    //explore the subtree
                    foreach (ComponentTree ct in pst.SubTrees)
                    {
                        this.TravelTreeToFindVisuals(ct.tree, nodePath);
                    }
                }
            }
            else if (lst != null)
            {
                foreach (VisualTreeNode vt in lst.Leaves)
                {
                    if (vt.Node.NodePath.Equals(nodePath))
                    {
                        _foundVisuals.Add(vt);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first drawing in the drawer whose path equals the node's, or null when the
        /// drawer is null or none match.
        /// </summary>
        private VisualTreeNode FindDrawingNode(DrawingDrawer drawingDrawer, DocumentNode node)
        {
            if (drawingDrawer != null)
            {
                foreach (var kvp in drawingDrawer.Drawings)
                {
                    VisualTreeNode drawingNode = kvp.Value;
                    if (drawingNode.Node.NodePath.Equals(node.NodePath))
                    {
                        return drawingNode;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Client Interface
        /// <summary>
        /// Created lazily on the first read, so the getter never returns null, though the setter
        /// can store null for the next read to replace.
        /// </summary>
        private CppInterface _clientInterface;
        public CppInterface ClientInterface
        {
            get
            {
                if (_clientInterface == null)
                {
                    _clientInterface = new CppInterface(this);
                }
                return _clientInterface;
            }
            set
            {
                _clientInterface = value;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Builds a new set of document nodes from the selected tiles on every read. Callers get a
        /// snapshot that later selection changes do not alter.
        /// </summary>
        private TreehouseModel.HashSet<DocumentNode> SelectedNodes
        {
            get
            {
                TreehouseModel.HashSet<DocumentNode> dn = new TreehouseModel.HashSet<DocumentNode>();

                foreach (VisualTreeNode vn in SelectedVisualNodes)
                {
                    dn.Add(vn.Node);
                }

                return dn;
            }
        }

        public string Title { get; set; }

        public bool FirstDrawerClicked
        {
            get { return firstDrawerClicked; }
            set { firstDrawerClicked = value; }
        }

        public AppSettings Settings
        {
            get { return settings; }
        }

        /// <summary>
        /// Uses _resource_lang, so the help path follows the last language requested, even if its
        /// dictionary failed to load.
        /// </summary>
        public static string TreehouseHelpFile()
        {
            return TreehouseFileInterface.SolidWorksPath.SolidWorksHome + "\\lang\\" + _resource_lang + "\\treehouse.chm";
        }

        public string OpenFile
        {
            get
            {
                return openFile;
            }
        }

        public VisualTree VisualTree
        {
            get
            {
                return visualTree;
            }
        }

        public Toolbar Toolbar
        {
            get
            {
                return toolbar;
            }
        }

        public bool ShiftDown
        {
            get
            {
                return shiftDown;
            }
            set
            {
                shiftDown = value;
                Notify("ShiftDown");
            }
        }

        /// <summary>
        /// With no root configuration loaded there is nothing to save.
        /// CheckIfOkayToCloseAndSaveChanges then proceeds without asking.
        /// </summary>
        public bool TreeChangedSinceSave
        {
            get
            {
                if (visualTree.RootConfiguration != null)
                    return visualTree.RootConfiguration.Document.ChangedSinceSave;
                else
                    return false;
            }
        }

        public bool PropertiesOpen
        {
            get { return propertiesOpen; }
            set { propertiesOpen = value; }
        }

        /// <summary>
        /// Turns the tree, the template picker, the toolbar and the navigator off or on together.
        /// ShowWaitDisplay sets this to true and HideWaitDisplay sets it back.
        /// </summary>
        public bool InteractionDisabled
        {
            get
            {
                return interactionDisabled;
            }
            set
            {
                interactionDisabled = value;
                if (interactionDisabled)
                {
                    visualTree.IsEnabled = false;
                    templatePicker.InteractionDisabled = true;
                    this.Toolbar.IsEnabled = false;
                    navigatorController.IsEnabled = false;
                }
                else
                {
                    visualTree.IsEnabled = true;
                    templatePicker.InteractionDisabled = false;
                    this.Toolbar.IsEnabled = true;
                    navigatorController.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// The setter traces the change, then paints outerGrid with a new solid brush and keeps the
        /// color for the getter.
        /// </summary>
        public Color VisualTreeViewerBackgroundColor
        {
            get
            {
                return visualTreeViewerBackgroundColor;
            }
            set
            {
                Trace.WriteLine(string.Format("Setting VisualTreeViewerBackgroundColor to {0}", value));
                outerGrid.Background = new SolidColorBrush(value);
                visualTreeViewerBackgroundColor = value;
            }
        }

        /// <summary>
        /// The setter also stores the value for the mouse-location readout and raises change
        /// notifications for both bindings.
        /// </summary>
        public Visibility VisualTreeViewerControlsVisibility
        {
            get
            {
                return visualTreeViewerControlsVisibility;
            }
            set
            {
                visualTreeViewerControlsVisibility = value;
                mouseLocationVisibility = value;
                Notify("VisualTreeViewerControlsVisibility");
                Notify("MouseLocationVisibility");
            }
        }

        public Visibility VisualTreeViewerNavigatorVisibility
        {
            get
            {
                return visualTreeViewerNavigatorVisibility;
            }
            set
            {
                visualTreeViewerNavigatorVisibility = value;
                Notify("VisualTreeViewerNavigatorVisibility");
            }
        }

        /// <summary>
        /// Reads and writes TemplateGrid.Visibility directly. The setter ignores calls made before
        /// InitializeComponent has created the grid.
        /// </summary>
        public Visibility VisualTreeViewerTemplatePanelVisibility
        {
            get
            {
                return TemplateGrid.Visibility;
            }
            set
            {
                if (TemplateGrid != null)
                    TemplateGrid.Visibility = value;
            }
        }

        public Visibility MouseLocationVisibility
        {
            get
            {
                return Visibility.Hidden;
            }
        }

        public PropertiesDialog PropertiesDialog { get { return propertiesDialog; } }

        public Point ZoomStartPoint
        {
            get
            {
                return zoomStartPoint;
            }
            set
            {
                zoomStartPoint = value;
            }
        }

        public Point ZoomEndPoint
        {
            get
            {
                return zoomEndPoint;
            }
            set
            {
                zoomEndPoint = value;
            }
        }

        public bool CapturingZoomArea
        {
            get
            {
                return capturingZoomArea;
            }
        }

        public string MouseLocation
        {
            get
            {
                return mouseLocation;
            }
            set
            {
                mouseLocation = value;
                Notify("MouseLocation");
            }
        }

        /// <summary>
        /// Loaded from the manifest resource on first use and then cached in the static field.
        /// </summary>
        public static Cursor CopyCursor
        {
            get
            {
                if (copyCur == null)
                {
                    copyCur = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("TreehouseLibrary.CopyCursor.cur"));
                }
                return copyCur;
            }
        }

        public bool IsNavigatorOpen
        {
            get
            {
                return navigatorOpen;
            }
        }

        public ConfigurationControl ConfigurationControl
        {
            get { return configurationControl; }
        }
        #endregion

        public TemplatePicker TemplatePicker
        {
            get { return templatePicker; }
        }

        #region Change Drawing Path Height
        /// <summary>
        /// Asks every drawing drawer in the tree to recompute its height against the tile that owns
        /// it.
        /// </summary>
        public void ChangeAllDrawingDrawersHeight()
        {
            TravelTreeToChangeDrawersHeight(visualTree.Root);
        }

        private void TravelTreeToChangeDrawersHeight(VisualSubTree curTree)
        {
            if (curTree == null)
                return;

            //if the current tree is a parent subtree it has children that we need to explore
            ParentSubTree pst = curTree as ParentSubTree;

            //leaf subtrees have children that we need to iterate and also don't have children so we don't check for their existence
            VisualLeafGroup lst = curTree as VisualLeafGroup;

            //if this subtree has children
            if (pst != null)
            {
                //if the node has drawings iterate on the children
                DrawingDrawer drawingDrawer = pst.VisualNode.DrawingDrawer;
                if (drawingDrawer != null)
                {
                    drawingDrawer.SetParentHeight(pst.VisualNode);
                }

                foreach (ComponentTree ct in pst.SubTrees)
                {
                    this.TravelTreeToChangeDrawersHeight(ct.tree);
                }
            }
            else if (lst != null)
            {
                foreach (VisualTreeNode vt in lst.Leaves)
                {
                    if (vt.DrawingDrawer != null)
                    {
                        vt.DrawingDrawer.SetParentHeight(vt);
                    }
                }
            }
        }
        #endregion

        #region Show Images on Tiles
        //just show what they were before
        public void ShowFileImagesOnTiles()
        {
            // Runs the same walk as ShowFileIconsOnTiles. The walk re-reads the current settings
            // on each tile, so one pass serves both image and icon changes.
            TravelTreeToShowImagesOnTiles(visualTree.Root);
        }

        internal void ShowFileIconsOnTiles()
        {
            TravelTreeToShowImagesOnTiles(visualTree.Root);
        }

        /// <summary>
        /// Tells every tile, and each drawing in its drawer, to refresh its image parts. Each
        /// drawer is then re-heighted against its owner, because a tile's size changes when images
        /// are shown or hidden.
        /// </summary>
        private void TravelTreeToShowImagesOnTiles(VisualSubTree curTree)
        {
            if (curTree == null)
                return;

            //if the current tree is a parent subtree it has children that we need to explore
            ParentSubTree pst = curTree as ParentSubTree;

            //leaf subtrees have children that we need to iterate and also don't have children so we don't check for their existence
            VisualLeafGroup lst = curTree as VisualLeafGroup;

            //if this subtree has children
            if (pst != null)
            {
                /// if the node has drawings iterate on the children
                pst.VisualNode.NotifyTileImagesComponents();
                DrawingDrawer drawingDrawer = pst.VisualNode.DrawingDrawer;
                if (drawingDrawer != null)
                {
                    foreach (var kvp in drawingDrawer.Drawings)
                    {
                        kvp.Value.NotifyTileImagesComponents();
                    }
                    drawingDrawer.SetParentHeight(pst.VisualNode);
                }

                foreach (ComponentTree ct in pst.SubTrees)
                {
                    this.TravelTreeToShowImagesOnTiles(ct.tree);
                }
            }
            else if (lst != null)
            {
                foreach (VisualTreeNode vt in lst.Leaves)
                {
                    vt.NotifyTileImagesComponents();

                    if (vt.DrawingDrawer != null)
                    {
                        foreach (var kvp in vt.DrawingDrawer.Drawings)
                        {
                            kvp.Value.NotifyTileImagesComponents();
                        }

                        vt.DrawingDrawer.SetParentHeight(vt);
                    }
                }
            }
        }
        #endregion

        #region Change tile names
        /// <summary>
        /// Asks every tile and every drawing tile to rebuild its displayed name. Within each owner,
        /// the drawings are renamed before the owner itself.
        /// </summary>
        public void ChangeTileNames()
        {
            TravelTreeToChangeTileName(visualTree.Root);
        }

        private void TravelTreeToChangeTileName(VisualSubTree curTree)
        {
            if (curTree == null)
                return;

            //if the current tree is a parent subtree it has children that we need to explore
            ParentSubTree pst = curTree as ParentSubTree;

            //leaf subtrees have children that we need to iterate and also don't have children so we don't check for their existence
            VisualLeafGroup lst = curTree as VisualLeafGroup;

            //if this subtree has children
            if (pst != null)
            {
                /// if the node has drawings iterate on the children
                DrawingDrawer drawingDrawer = pst.VisualNode.DrawingDrawer;
                if (drawingDrawer != null)
                {
                    foreach (var kvp in drawingDrawer.Drawings)
                    {
                        kvp.Value.ChangeTileName();
                    }
                }

                pst.VisualNode.ChangeTileName();

                foreach (ComponentTree ct in pst.SubTrees)
                {
                    this.TravelTreeToChangeTileName(ct.tree);
                }
            }
            else if (lst != null)  //change all the tiles to show the same bits
            {
                foreach (VisualTreeNode vt in lst.Leaves)
                {
                    if (vt.DrawingDrawer != null)
                    {
                        foreach (var kvp in vt.DrawingDrawer.Drawings)
                        {
                            kvp.Value.ChangeTileName();
                        }
                    }

                    vt.ChangeTileName();
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the bound properties. It does nothing while no handler is
        /// attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public void UpdateNavigator()
        {
            navigatorController.UpdateNavigator();
        }

        #region Zoom, Scroll, Transform

        /// <summary>
        /// Size of the scrollable grid at a given zoom. Sizes are divided by zoom, so a larger zoom
        /// shows a smaller tree. The grid is twice the control's size plus the scaled tree, minus
        /// ScrollMargin, which leaves room to pan the tree to any edge. For example, an 800x600
        /// control with a tree 1600 wide and 1200 tall at zoom 2 gives 1600+800-50 = 2350 by
        /// 1200+600-50 = 1750. Before layout it returns 0x0.
        /// </summary>
        private Size GridDimensionsWithZoom(double zoom)
        {
            Size gridSize = new Size(0, 0);
            if (this.ActualHeight == 0 || this.ActualWidth == 0)
                return gridSize;

            // Width uses BoundedWidth, the tree's horizontal extent, while height uses the tree's
            // ActualHeight.
            Size zoomedSize = new Size(visualTree.BoundedWidth / zoom, visualTree.ActualHeight / zoom);
            gridSize.Width = Math.Max(0, this.ActualWidth * 2 + zoomedSize.Width - ScrollMargin);
            gridSize.Height = Math.Max(0, this.ActualHeight * 2 + zoomedSize.Height - ScrollMargin);
            return gridSize;
        }

        /// <summary>
        /// Where the tree's top-left lands in the grid so that its horizontal bounds are centered.
        /// Continuing the example above, bounds with offset 200 and width 1400 scale to 100 and
        /// 700, so X = 2350/2 - (100 + 350) = 725, and Y = 1750/2 - 1200/4 = 575.
        /// </summary>
        private Point GetTreeTopLeftWithZoom(double zoom)
        {
            Point p = new Point(0, 0);
            if (this.ActualHeight == 0 || this.ActualWidth == 0 || this.visualTree.Root == null)
                return p;

            Size zoomedSize = GridDimensionsWithZoom(zoom);

            OffsetWidth horizBounds = visualTree.Root.HorizontalBounds;
            horizBounds.Offset /= zoom;
            horizBounds.Width /= zoom;
            // Centering uses the bounds' own midpoint, so a tree whose content starts at a nonzero
            // offset still lands in the middle.
            p.X = zoomedSize.Width / 2 - (horizBounds.Offset + horizBounds.Width / 2);
            p.Y = zoomedSize.Height / 2 - visualTree.ActualHeight / (zoom * 2);

            return p;
        }


        /// <summary>
        /// Resizes the grid for the current zoom and places the tree at GetTreeTopLeftWithZoom. Any
        /// exception is traced rather than thrown, because this runs from layout and size events.
        /// </summary>
        private void UpdateScrollSize()
        {
            try
            {
                if (this.ActualWidth == 0 || this.ActualHeight == 0)
                    return;

                // The grid is sized even when there is no root yet, so an empty document still
                // gets a scrollable area.
                Grid.Width = GridDimensionsWithZoom(visualTree.Zoom).Width;
                Grid.Height = GridDimensionsWithZoom(visualTree.Zoom).Height;

                if (this.visualTree.Root == null)
                    return;

                Point topLeft = GetTreeTopLeftWithZoom(visualTree.Zoom);

                // The margin puts the root's midpoint at the grid's horizontal center. The render
                // transform then adds topLeft.X - hz, so the tree's rendered left edge ends at
                // topLeft.X.
                double hz = (Grid.Width / 2) - (visualTree.Root.ActualWidth / visualTree.Zoom / 2);
                visualTree.Margin = new Thickness(hz, topLeft.Y, 0, 0);
                visualTree.RenderTransform = new TranslateTransform(topLeft.X - hz, 0);
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
            }
        }

        /// <summary>
        /// The tree's top-left in grid coordinates at the current zoom.
        /// </summary>
        public Point TopLeftInGrid()
        {
            return GetTreeTopLeftWithZoom(visualTree.Zoom);
        }

        /// <summary>
        /// Subtracting the scroll offsets turns a grid position into a position in the visible
        /// viewport.
        /// </summary>
        public Point TopLeftInViewport()
        {
            Point p = TopLeftInGrid();
            p.Offset(-ScrollViewer.HorizontalOffset, -ScrollViewer.VerticalOffset);
            return p;
        }

        private Point TopLeftInViewportWithZoom(double zoom)
        {
            Point p = GetTreeTopLeftWithZoom(zoom);
            p.Offset(-ScrollViewer.HorizontalOffset, -ScrollViewer.VerticalOffset);
            return p;
        }
        #endregion

        #region SetViewTree
        /// <summary>
        /// Any change to the tree's content re-runs the grid sizing and tree placement.
        /// </summary>
        private void ViewTreeUpdated(object sender, EventArgs e)
        {
            UpdateScrollSize();
        }

        #endregion

        #region Window Events

        /// <summary>
        /// On first load, the tree is sized, centered, and given keyboard focus, so the letter
        /// shortcuts work at once.
        /// </summary>
        private void ViewTreeLoaded(object sender, RoutedEventArgs e)
        {
            UpdateScrollSize();
            CenterScrollView();
            this.Focus();
        }

        /// <summary>
        /// Only acts when a FitView was deferred earlier and a document is loaded.
        /// </summary>
        private void visualTree_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.visualTree.RootConfiguration == null)
                return;

            // The flag is cleared before FitView runs. If the sizes are still zero, FitView sets
            // it again rather than having it wiped afterwards.
            bool doFit = fitOnNextSizeChange;
            fitOnNextSizeChange = false;
            if (doFit)
                FitView();
        }

        //always fit to the base node
        public void FitView()
        {
            // Deferred until both the tree and this control have a width and a height, because the
            // zoom ratios below would divide by zero or mean nothing.
            if (visualTree.ActualWidth == 0 || this.ActualWidth == 0 || visualTree.ActualHeight == 0 || this.ActualHeight == 0)
            {
                fitOnNextSizeChange = true;
                return;
            }
            double visualTreeWidth = visualTree.ActualWidth;

            if (this.visualTree.Root != null)
                visualTreeWidth = visualTree.BoundedWidth;

            // Re-enables zoom-to-area, which gets disabled when the view is zoomed in very far.
            if (!this.Toolbar.zoomToArea.IsEnabled)
                this.Toolbar.zoomToArea.IsEnabled = true;

            // A band 110 px wide and 32 px high is kept out of the area the tree is fitted into.
            double width = this.ActualWidth - 110;
            double height = this.ActualHeight - 32;
            // The zoom is the larger of the width and height ratios, and never below 1, so fitting
            // only ever shrinks the tree. For example, a 2000 by 600 tree in a 1000 by 600 area
            // gives max(2050/1000, 650/600, 1) = 2.05.
            double newZoom = Math.Max(Math.Max((visualTreeWidth + ScrollMargin) / width, (visualTree.ActualHeight + ScrollMargin) / height), 1);
            // The fit zoom given to the tree is at least 10.
            visualTree.SetZoomToFit(newZoom > 10 ? newZoom : 10);

            // Node images are rebuilt only if the zoom moved more than 0.1 since the last rebuild.
            // The tiles are then reloaded after the new zoom takes effect.
            bool newImagesLoaded = UpdateImages(newZoom);
            visualTree.Zoom = newZoom;

            if (newImagesLoaded)
                ReLoadAllImages();
            UpdateScrollSize();
            CenterScrollView();

            CloseLoadingPopUp();
        }

        /// <summary>
        /// Keeps newly added tiles visible. It computes the box around each tile's parent subtree
        /// in tree units, padded by 10. A box already on screen just restores the focus tile. A box
        /// larger than the screen is zoomed and scrolled to fit, and any other off-screen box is
        /// scrolled just far enough to come into view.
        /// </summary>
        public void FitViewToShowNodes(List<VisualTreeNode> nodes)
        {
            // With the setting off, the view only returns the focus tile to where SetFocusNode
            // recorded it.
            if (!Settings.KeepNewNodesOnScreen)
            {
                MaintainFocusOnNode();
                return;
            }

            // The corners start at opposite infinities, so the first tile's box sets both.
            Point maxCornerInTreePoints = new Point(double.NegativeInfinity, double.NegativeInfinity);
            Point minCornerInTreePoints = new Point(double.PositiveInfinity, double.PositiveInfinity);
            foreach (VisualTreeNode vtn in nodes)
            {
                // The parent's subtree is measured, so the box covers the new tile's siblings too.
                // A tile without a parent subtree uses its own.
                VisualSubTree tree = null;
                if (vtn.Tree.ParentTree != null)
                {
                    tree = vtn.Tree.ParentTree;
                }
                else
                {
                    tree = vtn.Tree;
                }

                Point topLeftPoint = tree.GetLayoutPoint(VisualSubTree.LayoutLocation.TOP_LEFT);
                OffsetWidth hb = tree.HorizontalBounds;

                if (topLeftPoint.X + hb.Offset < minCornerInTreePoints.X)
                    minCornerInTreePoints.X = topLeftPoint.X + hb.Offset;
                if (topLeftPoint.Y < minCornerInTreePoints.Y)
                    minCornerInTreePoints.Y = topLeftPoint.Y;
                if (topLeftPoint.X + hb.Offset + hb.Width + tree.DesiredSize.Width > maxCornerInTreePoints.X)
                    maxCornerInTreePoints.X = topLeftPoint.X + hb.Offset + hb.Width;
                if (topLeftPoint.Y + tree.DesiredSize.Height > maxCornerInTreePoints.Y)
                    maxCornerInTreePoints.Y = topLeftPoint.Y + tree.DesiredSize.Height;
            }
            // The 10-unit padding is in tree units and shrinks by the zoom on screen.
            minCornerInTreePoints.X -= 10;
            minCornerInTreePoints.Y -= 10;
            maxCornerInTreePoints.X += 10;
            maxCornerInTreePoints.Y += 10;
            // Tree-unit corners are mapped to the viewport by dividing by the zoom and adding the
            // tree's viewport top-left.
            Point tlViewTree = TopLeftInViewport();
            Point minInViewport = new Point(tlViewTree.X + minCornerInTreePoints.X / visualTree.Zoom, tlViewTree.Y + minCornerInTreePoints.Y / visualTree.Zoom);
            Point maxInViewport = new Point(minInViewport.X + (maxCornerInTreePoints.X - minCornerInTreePoints.X) / visualTree.Zoom, minInViewport.Y + (maxCornerInTreePoints.Y - minCornerInTreePoints.Y) / visualTree.Zoom);
            //if the node is off-screen
            if (maxInViewport.X > ActualWidth || maxInViewport.Y > ActualHeight || minInViewport.X < 0 || minInViewport.Y < 0)
            {
                //and if the selection is larger than can fit on the screen
                if ((maxCornerInTreePoints.X - minCornerInTreePoints.X) / visualTree.Zoom > ActualWidth ||
                    (maxCornerInTreePoints.Y - minCornerInTreePoints.Y) / visualTree.Zoom > ActualHeight)
                {
                    //zoom so that we see all the selected nodes fits on the screen
                    double newZoom = Math.Max((maxCornerInTreePoints.X - minCornerInTreePoints.X) / ActualWidth,
                        (maxCornerInTreePoints.Y - minCornerInTreePoints.Y) / ActualHeight);
                    
                    //scroll so that the min corner is top-left in screen (+its padding)
                    Point topLeftUnzoomed = TopLeftInViewportWithZoom(newZoom);
                    // The corners are mapped again using the tree position the new zoom would
                    // give. For example, a box 3000 by 900 tree units on a 1000 by 600 control
                    // gives newZoom = max(3, 1.5) = 3.
                    Point zoomedMin = new Point(topLeftUnzoomed.X + minCornerInTreePoints.X /newZoom, topLeftUnzoomed.Y + minCornerInTreePoints.Y / newZoom);
                    Point zoomedMax = new Point(topLeftUnzoomed.X + maxCornerInTreePoints.X /newZoom, topLeftUnzoomed.Y + maxCornerInTreePoints.Y / newZoom);

                    // Each move is the distance one edge overshoots the viewport. When both
                    // opposite edges overshoot, only the left or top correction is used.
                    double moveTop = 0;
                    double moveLeft = 0;
                    double moveRight = 0;
                    double moveBottom = 0;
                    if(zoomedMax.X > ActualWidth)
                        moveRight = zoomedMax.X - ActualWidth;
                    if(zoomedMin.X < 0)
                        moveLeft = -zoomedMin.X;
                    if(zoomedMax.Y > ActualHeight)
                        moveBottom = zoomedMax.Y - ActualHeight;
                    if(zoomedMin.Y < 0)
                        moveTop = -zoomedMin.Y;

                    Size gridSize = GridDimensionsWithZoom(newZoom);
                    double newOffsetY = 0;
                    double newOffsetX = 0;
                    if (moveLeft != 0)
                    {
                        newOffsetX = -moveLeft;
                    }
                    else if (moveRight != 0)
                    {
                        newOffsetX = moveRight;
                    }
                    if (moveTop != 0)
                    {
                        newOffsetY = -moveTop;
                    }
                    else if (moveBottom != 0)
                    {
                        newOffsetY = moveBottom;
                    }
                    else
                    {
                        // When nothing overshoots vertically, the scroll follows the change in the
                        // box's top between the old and new zoom, so it keeps its height on
                        // screen.
                        newOffsetY = zoomedMin.Y - minInViewport.Y;
                    }
                    // Sets the grid size, the zoom, the tree placement and both scroll offsets in
                    // one step.
                    AnimateViewToPositionZoom(ScrollViewer.HorizontalOffset + newOffsetX, ScrollViewer.VerticalOffset + newOffsetY, newZoom, gridSize.Width, gridSize.Height);
                }
                else
                {
                    // The box fits at the current zoom, so only the scroll changes. Top beats
                    // bottom and left beats right, keeping the box's upper-left corner visible.
                    double moveBottom = 0;
                    double moveLeft = 0;
                    double moveRight = 0;
                    double moveTop = 0;
                    if (maxInViewport.X > ActualWidth)
                        moveRight = maxInViewport.X - ActualWidth;
                    if (minInViewport.X < 0)
                        moveLeft = -minInViewport.X;
                    if (maxInViewport.Y > ActualHeight)
                        moveBottom = maxInViewport.Y - ActualHeight;
                    if (minInViewport.Y < 0)
                        moveTop = -minInViewport.Y;

                    if (moveTop != 0)
                    {
                        ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset - moveTop);
                    }
                    else if (moveBottom != 0)
                    {
                        ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + moveBottom);
                    }

                    if (moveLeft != 0)
                    {
                        ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset - moveLeft);
                    }
                    else if (moveRight != 0)
                    {
                        ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + moveRight);
                    }
                }
            }
            else
            {
                MaintainFocusOnNode();
            }           

            // Only the first tile in the list is told the zoom it was fitted at; the loop breaks
            // after it.
            foreach(VisualTreeNode vtn in nodes)
            {
                vtn.SetNodeFittedWithZoom(visualTree.Zoom);
                break;
            }
        }

        /// <summary>
        /// A new document starts at zoom 1, with the tree's origin horizontally centered and
        /// ScrollMargin * 2 = 100 px below the top of the viewport.
        /// </summary>
        public void NewDocZoom()
        {
            visualTree.Zoom = 1;
            UpdateScrollSize();

            MoveViewTreePoinToViewportPoint(new Point(0, 0), new Point(ActualWidth / 2 - visualTree.ActualWidth / 2, ScrollMargin * 2));
        }

        /// <summary>
        /// The same placement as UpdateScrollSize, but for given grid dimensions and zoom, followed
        /// by an immediate scroll.
        /// </summary>
        private void AnimateViewToPositionZoom(double scrollHoriz, double scrollVert, double zoom, double gridWidth, double gridHeight)
        {
            Grid.Width = gridWidth;
            Grid.Height = gridHeight;

            visualTree.Zoom = zoom;
            if(visualTree.Root != null)
            {
                Point topLeft = GetTreeTopLeftWithZoom(visualTree.Zoom);

                double hz = (Grid.Width / 2) - (visualTree.Root.ActualWidth / visualTree.Zoom / 2);
                visualTree.Margin = new Thickness(hz, topLeft.Y, 0, 0);
                visualTree.RenderTransform = new TranslateTransform(topLeft.X - hz, 0);

            }
            ScrollViewer.ScrollToHorizontalOffset(scrollHoriz);
            ScrollViewer.ScrollToVerticalOffset(scrollVert);
        }

        /// <summary>
        /// Scrolls so the tree's bounds are horizontally centered in the area left after the 110 px
        /// band, and near the top vertically. For example, a 1110 px control with a 600 px wide
        /// tree at zoom 1 gives leftMargin (1110 - 110 - 600)/2 = 200.
        /// </summary>
        private void CenterScrollView()
        {
            Point topLeft = TopLeftInGrid();

            if (Double.IsNaN(topLeft.X) || Double.IsNaN(topLeft.Y))
                return;

            //   left margin         treewidth
            // |            |<------------------>|
            // +------------+--------------------+
            // | topleft    |                    |
            // |            |                    |
            // +---centered topleft---------------+ top
            double leftMargin = (ActualWidth - 110 - visualTree.BoundedWidth / visualTree.Zoom) / 2;
            // The top gap is capped at 100 px while the tree fits across.
            double topMargin = Math.Min(100, (this.ActualHeight - visualTree.ActualHeight / visualTree.Zoom) / 2);
            // When the tree is too wide, with less than 10 px to spare, it is centered vertically
            // without the cap instead.
            if (leftMargin < 10)
            {
                topMargin = (this.ActualHeight - visualTree.ActualHeight / visualTree.Zoom) / 2;
            }
            // Adds back the root's horizontal bounds offset, so centering is based on where the
            // content starts, not on the element's edge.
            double baseNodeHorizOffset = 0;
            if(visualTree.Root != null)
                baseNodeHorizOffset = visualTree.Root.HorizontalBounds.Offset / visualTree.Zoom;
            
            ScrollViewer.ScrollToHorizontalOffset(topLeft.X + baseNodeHorizOffset - leftMargin);
            // The extra 24 px leaves room above the tree for the name pop-up.
            ScrollViewer.ScrollToVerticalOffset(topLeft.Y - (topMargin + 24 /* pop up height */));
        }

        /// <summary>
        /// Records the tile's top-left in viewport pixels: its tree position divided by the zoom,
        /// plus the tree's viewport top-left. Passing null clears any pending focus.
        /// </summary>
        public void SetFocusNode(VisualTreeNode vtn)
        {
            focusNode = vtn;
            if (focusNode != null)
            {
                Point myPt = TopLeftInViewport();
                Point topLeft = vtn.GetLayoutPoint(VisualTreeNode.LayoutLocation.TOP_LEFT);
                myPt.X += (topLeft.X) / visualTree.Zoom;
                myPt.Y += (topLeft.Y) / visualTree.Zoom;
                focusPoint = myPt;
            }
        }

        /// <summary>
        /// One-shot. It scrolls so the recorded tile is back at the recorded viewport point after a
        /// layout change, then drops the record.
        /// </summary>
        public void MaintainFocusOnNode()
        {
            if (focusNode != null)
            {
                Point topLeft = focusNode.GetLayoutPoint(VisualTreeNode.LayoutLocation.TOP_LEFT);
                MoveViewTreePoinToViewportPoint(topLeft, focusPoint);
                focusNode = null;
            }
        }

        /// <summary>
        /// Converts a tree point to grid pixels, then scrolls so that pixel sits at the given
        /// viewport point. For example, tree top-left (700,500), tree point (200,100) at zoom 2 and
        /// viewport point (100,50) scroll to (800-100, 550-50) = (700,500).
        /// </summary>
        private void MoveViewTreePoinToViewportPoint(Point viewTreePoint, Point viewportPoint)
        {
            Point tl = TopLeftInGrid();
            Point newTL = new Point(tl.X + viewTreePoint.X / visualTree.Zoom, tl.Y + viewTreePoint.Y / visualTree.Zoom);

            ScrollViewer.ScrollToHorizontalOffset(newTL.X - viewportPoint.X);
            ScrollViewer.ScrollToVerticalOffset(newTL.Y - viewportPoint.Y);
        }

        /// <summary>
        /// Draws the rubber band from the zoom start point to the current mouse position. The
        /// InvalidateVisual calls in the mouse handlers trigger each redraw.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (capturingZoomArea)
            {
                Point pt = Mouse.GetPosition(this);

                Rect rect = new Rect(zoomStartPoint, pt);
                drawingContext.DrawRectangle(null, new Pen(Brushes.Black, 1), rect);
            }
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Keeps the tree fixed on screen during a resize. It reads the tree's viewport position,
        /// rebuilds the grid, then scrolls by however far the tree moved.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            try
            {
                // Before layout the position is NaN, and the adjustment is skipped.
                Point oldTopLeft = TopLeftInViewport();
                if(Double.IsNaN(oldTopLeft.X))
                    return;
                UpdateScrollSize();

                Point topLeft = TopLeftInViewport();
                ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset - (oldTopLeft.X - topLeft.X));
                ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset - (oldTopLeft.Y - topLeft.Y));

            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
            }
        }
        #endregion

        #region Legend


        /// <summary>
        /// Starts the show or hide storyboard from the legend's own resources, based on the current
        /// state, then flips the flag.
        /// </summary>
        public void ToggleLegendVisiblity()
        {
            Storyboard sb;

            if (!legendVisible)
            {
                sb = (Storyboard)HelpLegend.FindResource("ShowStoryBoard");

            }
            else
            {
                sb = (Storyboard)HelpLegend.FindResource("HideStoryBoard");
            }

            legendVisible = !legendVisible;
            sb.Begin(HelpLegend);
        }

        #endregion

        #region Config Control

        /// <summary>
        /// Associates the configuration control with the tile. If the control is not already
        /// visible, it is placed 10 px to the left of the tile, or 10 px to its right if the left
        /// side would go off screen. It is then shown modally unless already active, so the call
        /// blocks until it closes.
        /// </summary>
        public void ShowConfigControlForNode(VisualTreeNode vtn)
        {
            ConfigurationControl.AssociatedVisual = vtn;
            // A control that can already be seen keeps its current position.
            if (!ConfigurationControl.CanBeSeen)
            {
                Point topLeft = vtn.GetLayoutPoint(VisualTreeNode.LayoutLocation.TOP_LEFT);
                topLeft.X /= visualTree.Zoom;
                topLeft.Y /= visualTree.Zoom;

                Point viewportPoint = TopLeftInViewport();
                topLeft.Offset(viewportPoint.X, viewportPoint.Y);

                // The tile's top-left is converted from tree units to viewport pixels first, so
                // these offsets are in screen pixels.
                Point cc = new Point(topLeft.X - configurationControl.ActualWidth - 10, topLeft.Y);
                if (cc.X < 0)
                {
                    cc.X = topLeft.X + vtn.ActualWidth + 10;
                }

                configurationControl.MoveTo(cc.X, cc.Y);
            }
            // ShowDialog blocks here until the configuration control closes.
            if (!configurationControl.IsActive)
            {
                this.ConfigurationControl.ShowControl();
                configurationControl.ShowDialog();
            }
        }

        #endregion

        #region Properties Control

        /// <summary>
        /// Shows properties for the whole selection. A configuration name is passed only when every
        /// selected tile with a configuration shares it. For example, two tiles both on "Default"
        /// pass "Default", while "Default" and "Alt" pass an empty name. If the client supplies
        /// SetViewedNodes it takes over; otherwise a modal dialog opens with this control disabled.
        /// </summary>
        public void ShowProperties(VisualTreeNode sourceNode, bool isForSaveAsNewDoc=false)
        {
            // Blocks reentry while a properties dialog is already up.
            if (propertiesOpen)
            {
                return;
            }

            string configName = "";
            if (SelectedVisualNodes != null && SelectedVisualNodes.Count > 0)
            {
                var firstConfiguration = SelectedVisualNodes.First.Configuration;
                if (firstConfiguration != null)
                    configName = firstConfiguration.Name;
            }

            // Tiles without a configuration are skipped, so they never clear the shared name.
            foreach (VisualTreeNode item in SelectedVisualNodes)
            {
                if (item.Configuration != null && item.Configuration.Name != configName)
                {
                    configName = "";
                    break;
                }
            }

            // In the client path, propertiesOpen stays false, because the client owns the display.
            if (ClientInterface?.SetViewedNodes != null)
            {
                ClientInterface.SetViewedNodes(SelectedNodes, isForSaveAsNewDoc, configName);
            }
            else
            {
                // IsEnabled is false only while ShowDialog blocks, and is restored as soon as it
                // returns.
                propertiesDialog.SetViewedNodes(SelectedNodes, isForSaveAsNewDoc, configName);
                propertiesOpen = true;
                this.IsEnabled = false;
                propertiesDialog.ShowDialog();
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Clears the guard flag before closing, so the closed-event handler that calls back here
        /// finds the flag already reset.
        /// </summary>
        private void HideProperties()
        {
            propertiesOpen = false;
            propertiesDialog.Close();
        }

        private void PropertiesDialogClosed(object sender, EventArgs e)
        {
            HideProperties();
        }
        #endregion

        #region Node Selection Handling

        /// <summary>
        /// The selected tiles. Each tile's Selected flag is kept in step by callers, and
        /// ClearAllSelections clears both the flags and the set.
        /// </summary>
        public TreehouseModel.HashSet<VisualTreeNode> SelectedVisualNodes = new TreehouseModel.HashSet<VisualTreeNode>();

        /// <summary>
        /// Replaces the selection with a single tile. The tile's Selected flag is left to the
        /// caller.
        /// </summary>
        public void SetSelectedNode(VisualTreeNode vtn)
        {
            ClearAllSelections();
            AddNodeToSelection(vtn);
        }

        /// <summary>
        /// True when the selection holds any tile besides this one. For example, with {a,b} and a
        /// the answer is true, with {a} and a it is false, and with {b} and a it is true.
        /// </summary>
        public bool HasOtherSelectedNodes(VisualTreeNode vtn)
        {
            if (!SelectedVisualNodes.Contains(vtn))
                return (SelectedVisualNodes.Count > 0);
            else
                return (SelectedVisualNodes.Count > 1);
        }

        /// <summary>
        /// While the configuration control is showing, it follows the most recently added tile.
        /// </summary>
        public void AddNodeToSelection(VisualTreeNode vtn)
        {
            SelectedVisualNodes.Add(vtn);
            if (this.ConfigurationControl.IsShown)
            {
                this.ConfigurationControl.AssociatedVisual = vtn;
            }
        }

        /// <summary>
        /// Focus returns to the viewer only when the tile was actually in the selection.
        /// </summary>
        public void RemoveNodeFromSelection(VisualTreeNode vtn)
        {
            if (SelectedVisualNodes.Remove(vtn))
            {
                this.Focus();
            }
        }

        /// <summary>
        /// Unflags each selected tile, then empties the set. Any exception is traced and swallowed,
        /// so a failed pass may leave some tiles still flagged.
        /// </summary>
        public void ClearAllSelections()
        {
            try
            {
                if (SelectedVisualNodes.Count() > 0)
                {
                    foreach (object vt in SelectedVisualNodes)
                    {
                        ((VisualTreeNode)vt).Selected = false;
                    }
                    SelectedVisualNodes.Clear();
                }
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
            }
        }

        /// <summary>
        /// Shift counts as released only when neither shift key is still held. Releasing one shift
        /// key while holding the other keeps ShiftDown true.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.RightShift ||
                e.Key == Key.LeftShift)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                {
                    ShiftDown = false;
                }
            }
            base.OnPreviewKeyUp(e);
        }

        /// <summary>
        /// Shift presses are caught in the preview pass, so ShiftDown is set before child elements
        /// handle the key.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    break;
                case Key.RightShift:
                case Key.LeftShift:
                    ShiftDown = true;
                    break;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// A, P and D add an assembly, a part or a drawing under the single selected tile, and F
        /// fits the view. Escape closes the properties dialog or, failing that, leaves zoom-to-area
        /// mode.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Letter shortcuts are ignored while typing in a TextBox, such as a tile name, or
            // while interaction is disabled.
            bool focusIsAppropriate = (!InteractionDisabled && !(Keyboard.FocusedElement is System.Windows.Controls.TextBox));

            switch (e.Key)
            {
                case Key.A:
                    if(focusIsAppropriate)
                        AddNewAssembly();
                    break;
                case Key.P:
                    if(focusIsAppropriate)
                        AddNewPart();
                    break;
                case Key.D:
                    if(focusIsAppropriate)
                        AddNewDrawing();
                    break;
                case Key.F:
                    if(focusIsAppropriate)
                        FitView();
                    break;
                case Key.Escape:
                    if (propertiesOpen)
                    {
                        HideProperties();
                    }
                    else if (this.Toolbar.zoomToArea.IsChecked == true)
                    {
                        this.EndZoomToArea();
                    }
                    break;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Adds a child made from the given template under the one selected tile, in that tile's
        /// configuration. A selection of any other size is ignored.
        /// </summary>
        public void Add(DocumentTemplate template)
        {
            //Can't parent if we don't have exactly 1 selected node
            if (this.SelectedVisualNodes.Count != 1)
                return;

            // Nothing is added unless a main assembly template is available, whatever kind the
            // given template is.
            if (templatePicker.MainAssemblyTemplate == null)
                return;

            VisualTreeNode parent = SelectedVisualNodes.First;

            //Can't parent a part or a drawing
            if (!parent.Node.IsAssembly)
            {
                // A part or drawing parent can only take a template that is neither an assembly
                // nor a part.
                if(template.IsAssembly || template.IsPart)
                {
                    return;
                }
            }
            //This one covers that case for file to file relationship
            if (parent.Node.IsDrawing)
            {
                // A drawing never takes any child.
                return;
            }

            // The new node is built from the template and added to the parent's current
            // configuration by name.
            DocumentNode child = new DocumentNode(template, Settings);
            parent.Node.AddChildToConfiguration(parent.Configuration.Name, child, child.ActiveConfiguration, false, 1, false, true);
        }

        /// <summary>
        /// Adds a new assembly from the picker's main assembly template. It needs exactly one
        /// selected tile, which must be an assembly.
        /// </summary>
        public void AddNewAssembly()
        {
            if (this.SelectedVisualNodes.Count != 1)
                return;

            if (templatePicker.MainAssemblyTemplate == null)
                return;

            VisualTreeNode parent = SelectedVisualNodes.First;
            if (!parent.Node.IsAssembly)
                return;

            DocumentNode child = new DocumentNode(templatePicker.MainAssemblyTemplate, Settings);
            parent.Node.AddChildToConfiguration(parent.Configuration.Name, child, child.ActiveConfiguration, false, 1, false, true);
        }

        /// <summary>
        /// Like AddNewAssembly, but with the main part template. The parent must still be an
        /// assembly.
        /// </summary>
        public void AddNewPart()
        {
            if (this.SelectedVisualNodes.Count != 1)
                return;

            if (templatePicker.MainPartTemplate == null)
                return;

            VisualTreeNode parent = SelectedVisualNodes.First;
            if (!parent.Node.IsAssembly)
                return;

            DocumentNode child = new DocumentNode(templatePicker.MainPartTemplate, Settings);
            parent.Node.AddChildToConfiguration(parent.Configuration.Name, child, child.ActiveConfiguration, false, 1, false, true);
        }

        /// <summary>
        /// Any tile that is not a drawing can take a drawing, including parts.
        /// </summary>
        public void AddNewDrawing()
        {
            if (this.SelectedVisualNodes.Count != 1)
                return;

            if (templatePicker.MainDrawingTemplate == null)
                return;

            VisualTreeNode parent = SelectedVisualNodes.First;
            if (parent.Node.IsDrawing)
                return;

            DocumentNode child = new DocumentNode(templatePicker.MainDrawingTemplate, Settings);
            // Set before the add call, so that call sees which drawing drawer belongs to the new
            // child.
            parent.OpenDrawingDrawerForThisNode = child;
            parent.Node.AddChildToConfiguration(parent.Configuration.Name, child, child.ActiveConfiguration, false, 1, false, true);
        }
        #endregion

        #region Capture Mouse

        /// <summary>
        /// A middle double-click fits the view. Inside the scroll viewer, a press either starts a
        /// zoom rectangle or, off the tiles, starts a captured pan. Presses on tiles fall through
        /// to the tiles themselves.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && e.MiddleButton == MouseButtonState.Pressed)
            {
                MiddleMouseDoubleClick();
                e.Handled = true;
                return;
            }
            else if (ScrollViewer.IsMouseOver && !InteractionDisabled)
            {
                // Only one rectangle is captured at a time, and later presses are ignored until
                // mouse up ends it.
                if (this.Toolbar.zoomToArea.IsChecked == true && !capturingZoomArea)
                {
                    ZoomStartPoint = e.GetPosition(this);
                    capturingZoomArea = true;
                    InvalidateVisual();
                }
                else if (!visualTree.IsMouseOver)
                {
                    
                    // Capturing the mouse keeps move and up events coming here even when the
                    // pointer leaves the control. mouseMoved is reset, so a plain click can be
                    // told apart.
                    StartPan(e.GetPosition(this));
                    mouseMoved = false;
                    CaptureMouse();
                }
            }
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// Straight-line distance in pixels between two points.
        /// </summary>
        private double Distance(Point p1, Point p2)
        {
            return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        /// <summary>
        /// During a captured pan, the view follows the mouse. The cursor shows scroll-all only when
        /// there is content beyond the viewport. In zoom-area mode, the rectangle end is updated
        /// and redrawn.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured && !InteractionDisabled)
            {
                Point pt = e.GetPosition(this);
                Pan(pt);
                if (ScrollViewer.ExtentWidth > ScrollViewer.ViewportWidth ||
                    ScrollViewer.ExtentHeight > ScrollViewer.ViewportHeight)
                    Cursor = Cursors.ScrollAll;
                else
                    Cursor = Cursors.Arrow;

                // The 5 px threshold keeps small jitter in a click from being treated as a pan.
                if (Distance(panStartPoint, pt) > 5)
                {
                    mouseMoved = true;
                }
            }

            if (this.Toolbar.zoomToArea.IsChecked == true)
            {
                if (capturingZoomArea)
                {
                    ZoomEndPoint = e.GetPosition(this);
                    //force new start point so rect size is 0 at start
                    if (ZoomStartPoint.Equals(ZoomEndPoint))
                    {
                        return;
                    }

                    // The tree is dimmed to half opacity only once the rectangle has a size, then
                    // fully restored on release.
                    visualTree.Opacity = 0.5;
                    InvalidateVisual();
                }
            }
            base.OnPreviewMouseMove(e);

        }

        /// <summary>
        /// Captures the anchor for Pan. Pan measures from here rather than from the previous mouse
        /// position.
        /// </summary>
        public void StartPan(Point point)
        {
            panStartPoint = point;
            panStartScrollViewerOffset.X = ScrollViewer.HorizontalOffset;
            panStartScrollViewerOffset.Y = ScrollViewer.VerticalOffset;
        }

        /// <summary>
        /// Scrolls by the mouse's offset from the anchor, in the opposite direction, so the content
        /// follows the pointer. For example, moving the mouse 30 px right lowers the horizontal
        /// offset by 30.
        /// </summary>
        public void Pan(Point point)
        {
            if (!this.InteractionDisabled)
            {
                Point delta = new Point(panStartPoint.X - point.X, panStartPoint.Y - point.Y);

                ScrollViewer.ScrollToHorizontalOffset(panStartScrollViewerOffset.X + delta.X);
                ScrollViewer.ScrollToVerticalOffset(panStartScrollViewerOffset.Y + delta.Y);
            }
        }

        /// <summary>
        /// Zooms so the dragged rectangle fills the view. Each axis's zoom is the rectangle's share
        /// of the control times the current zoom. For example, at zoom 2 on a 1000 by 600 control,
        /// a 250 by 300 rectangle gives 0.5 and 1. The larger value wins, so the whole rectangle
        /// fits.
        /// </summary>
        private void ZoomToArea()
        {
            if (visualTree.Root == null)
                return;

            // Dividing the rectangle width by ActualWidth/zoom is the same as rectangle width /
            // ActualWidth * zoom.
            double zoomWidth = Math.Abs(zoomEndPoint.X - zoomStartPoint.X) / (ActualWidth / visualTree.Zoom);
            double zoomHeight = Math.Abs(zoomEndPoint.Y - zoomStartPoint.Y) / (ActualHeight / visualTree.Zoom);

            //if zoom is too big disallow zoom rect
            bool zoomWidthTooBig = false;
            bool zoomHeightTooBig = false;

            // Each axis is clamped to the range 0.1 to 10, and any clamp marks that axis.
            if (zoomWidth > 10)
            {
                zoomWidth = 10;
                zoomWidthTooBig = true;
            }
            if (zoomWidth < 0.1)
            {
                zoomWidth = 0.1;
                zoomWidthTooBig = true;
            }
            if (zoomHeight > 10)
            {
                zoomHeight = 10;
                zoomHeightTooBig = true;
            }
            if (zoomHeight < 0.1)
            {
                zoomHeight = 0.1;
                zoomHeightTooBig = true;
            }
            // When both axes were clamped, zoom-to-area is switched off and disabled.
            if (zoomWidthTooBig && zoomHeightTooBig)
            {
                this.Toolbar.zoomToArea.IsChecked = false;
                this.Toolbar.zoomToArea.IsEnabled = false;
                // The replacement zoom makes the root tile take 90% of the control's height, or
                // falls back to 0.1 before layout.
                double minZoom = ActualHeight > 0 ? visualTree.Root.VisualNode.ActualHeight / (ActualHeight * 0.9) : 0.1;
                // Exact equality with 0.1 holds here because the clamps above assigned that
                // literal.
                zoomWidth = (zoomWidth == 0.1) ? minZoom : zoomWidth;
                zoomHeight = (zoomHeight == 0.1) ? minZoom : zoomHeight;
            }
            // The larger value keeps both sides of the rectangle in view.
            double newZoom = (zoomWidth > zoomHeight) ? zoomWidth : zoomHeight;

            // Images are checked against the new zoom before it is applied, then reloaded after
            // scroll sizing is known.
            bool newImagesLoaded = UpdateImages(newZoom);
            visualTree.Zoom = newZoom;

            Point treeTopLeft = GetTreeTopLeftWithZoom(visualTree.Zoom);

            // The rectangle's top-left is taken as the smaller coordinate of each axis, so a drag
            // in any direction works.
            double zoomRectStartX = (zoomStartPoint.X < zoomEndPoint.X) ? zoomStartPoint.X : zoomEndPoint.X;
            double zoomRectStartY = (zoomStartPoint.Y < zoomEndPoint.Y) ? zoomStartPoint.Y : zoomEndPoint.Y;
            Point zoomRectTopLeftInGrid = new Point(zoomRectStartX, zoomRectStartY);
            // Converts the rectangle corner from this control's coordinates into the tree's own
            // coordinates.
            Point zoomRectTopLeftInViewTree = this.TranslatePoint(zoomRectTopLeftInGrid, visualTree);

            // The scroll target puts that tree point at the viewport's top-left at the new zoom.
            double newOffsetX = treeTopLeft.X + zoomRectTopLeftInViewTree.X / newZoom;
            double newOffsetY = treeTopLeft.Y + zoomRectTopLeftInViewTree.Y / newZoom;
            if (newImagesLoaded)
                ReLoadAllImages();
            UpdateScrollSize();
            ScrollViewer.ScrollToHorizontalOffset(newOffsetX);
            ScrollViewer.ScrollToVerticalOffset(newOffsetY);
        }

        /// <summary>
        /// Finishes a zoom rectangle when one is being captured. It then releases a pan capture,
        /// and a release without movement clears the selection.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (this.Toolbar.zoomToArea.IsChecked == true)
            {
                if (capturingZoomArea)
                {
                    ZoomEndPoint = e.GetPosition(this);
                    InvalidateVisual();

                    // Capture ends and opacity is restored before any early return, so the view
                    // never stays dimmed.
                    capturingZoomArea = false;
                    visualTree.Opacity = 1;

                    //force new start point so rect size is 0 at start
                    if (ZoomStartPoint.Equals(ZoomEndPoint))
                    {
                        // A click with no drag leaves zoom-to-area mode without zooming.
                        this.Toolbar.zoomToArea.IsChecked = false;
                        return;
                    }

                    // ZoomToArea may itself disable the mode when both axes were clamped.
                    ZoomToArea();

                    // At zoom 0.2 or below the view is enlarged five times or more, and the mode
                    // is switched off and disabled.
                    if (visualTree.Zoom <= 0.2)
                    {
                        this.EndZoomToArea();
                        this.Toolbar.zoomToArea.IsEnabled = false;
                    }
                }
            }

            // Only a pan started by OnPreviewMouseDown holds the capture, so zoom-area clicks do
            // not reach the selection clearing.
            if (IsMouseCaptured)
            {
                Cursor = Cursors.Arrow;
                ReleaseMouseCapture();

                // A click on empty background, with no pan, clears the selection.
                if (!mouseMoved)
                {
                    ClearAllSelections();
                    this.Focus();
                }
            }
            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// Sizes are divided by the zoom, so a wheel turn away from the user multiplies it by 1.1
        /// and shrinks the tree, and a turn toward the user divides by 1.1 and enlarges it, both
        /// about the pointer.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                // Zoom-to-area is re-enabled once the zoom is back at or above 0.2.
                Zoom(visualTree.Zoom * 1.1, e.GetPosition(this));
                if (!this.Toolbar.zoomToArea.IsEnabled && visualTree.Zoom >= 0.2)
                {
                    this.Toolbar.zoomToArea.IsEnabled = true;
                }
            }
            else
            {
                // Enlarging to 0.2 or below ends and disables zoom-to-area, matching the limit in
                // OnPreviewMouseUp.
                Zoom(visualTree.Zoom / 1.1, e.GetPosition(this));
                if (visualTree.Zoom <= 0.2)
                {
                    this.EndZoomToArea();
                    this.Toolbar.zoomToArea.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Applies the zoom, resizes the grid, then scrolls so the tree point under the anchor
        /// stays under the anchor. Ignored while interaction is disabled.
        /// </summary>
        public void Zoom(double zoom, Point anchor)
        {
            if (!InteractionDisabled)
            {
                // The image check happens before the zoom is applied, and the reload happens after
                // the scroll.
                bool newImagesLoaded = UpdateImages(zoom);
                visualTree.Zoom = zoom;
                UpdateScrollSize();

                // The anchor is translated into tree coordinates after the new zoom and placement
                // are set.
                Point tl = TranslatePoint(anchor, visualTree);
                Point moveToPoint = anchor;
                moveToPoint.X -= ZoomXOffset;
                moveToPoint.Y -= ZoomYOffset;
                // The zero offset constants leave the anchor itself as the target viewport point.
                MoveViewTreePoinToViewportPoint(tl, moveToPoint);

                if (newImagesLoaded)
                    ReLoadAllImages();
            }
        }

        /// <summary>
        /// Space in pixels subtracted from the grid size and added to the fit ratios, and doubled
        /// as the top gap for a new document.
        /// </summary>
        const double ScrollMargin = 50;

        const double ZoomXOffset = 0;
        const double ZoomYOffset = 0;

        /// <summary>
        /// The zoom the shared node images were last built for. Being static, it is shared by every
        /// viewer.
        /// </summary>
        private static double lastZoom = 1;
        /// <summary>
        /// Rebuilds the static node images only when the zoom moved more than 0.1 since the last
        /// rebuild, and reports whether it did. For example, 1.0 to 1.05 keeps the images, while
        /// 1.0 to 1.15 rebuilds them.
        /// </summary>
        private bool UpdateImages(double zoom)
        {
            if (Math.Abs(zoom - lastZoom) > 0.1)
            {
                DocumentNode.Zoom = zoom;
                DocumentNode.InitializeNodeImages();
                lastZoom = zoom;
                return true;
            }
            return false;
        }

        #endregion

        #region Template Drag Handling
        /// <summary>
        /// Depth-first search of the visual tree below an element, including the element itself.
        /// Matching needs the exact type, not a subclass, plus the element's Name.
        /// </summary>
        private DependencyObject GetChildOfTypeWithName(DependencyObject elt, Type type, string name)
        {
            if (elt == null)
                return null;

            // The cast is reached only after the exact type matched, so it assumes that type is a
            // FrameworkElement.
            if (elt.GetType() == type && ((FrameworkElement)elt).Name.Equals(name))
                return elt;

            // Recursion returns only matches, so the check on the child repeats what the recursive
            // call already tested.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(elt); i++)
            {
                DependencyObject child = GetChildOfTypeWithName(VisualTreeHelper.GetChild(elt, i), type, name);
                if (child != null && child.GetType() == type && ((FrameworkElement)child).Name.Equals(name))
                    return child;
            }
            return null;
        }

        /// <summary>
        /// Walks parents upward from the element, itself included, until a match or the top of the
        /// visual tree.
        /// </summary>
        private DependencyObject GetAncestorOfTypeWithName(DependencyObject elt, Type type, string name)
        {
            if (elt == null)
                return null;

            if (elt.GetType() == type && ((FrameworkElement)elt).Name.Equals(name))
                return elt;

            return GetAncestorOfTypeWithName(VisualTreeHelper.GetParent(elt), type, name);
        }

        /// <summary>
        /// Arms a template drag on mouse down in the template list.
        /// </summary>
        private void ListBoxItemDragBegin(object sender, MouseButtonEventArgs e)
        {
            dragging = true;
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// Once armed, a move with a selected template starts an in-process drag. The named
        /// template border, found below or above the element under the pointer, serves as the drag
        /// ghost. If no border is found, no drag starts.
        /// </summary>
        private void ListBoxItemDragMove(object sender, MouseEventArgs e)
        {
            if (dragging && sender is ListBox)
            {
                ListBox listBox = sender as ListBox;
                if (listBox.SelectedItem == null)
                {
                    base.OnPreviewMouseMove(e);
                    return;
                }

                // The data object carries the DocumentTemplate itself, which the drop handlers
                // read back by type.
                DataObject data = new DataObject();
                FrameworkElement source = e.OriginalSource as FrameworkElement;
                FrameworkElement templateBorder = GetChildOfTypeWithName(source, typeof(Border), "DocumentTemplateBorder") as FrameworkElement;
                if (templateBorder == null)
                    templateBorder = GetAncestorOfTypeWithName(source, typeof(Border), "DocumentTemplateBorder") as FrameworkElement;

                if (templateBorder == null)
                {
                    base.OnPreviewMouseMove(e);
                    return;
                }

                data.SetData(listBox.SelectedItem as DocumentTemplate);
                // Blocks until the drop completes or is cancelled, because DoDragDrop runs its own
                // loop inside StartDragInProcAdorner.
                StartDragInProcAdorner(sender, e, this, templateBorder, false, data, DragDropEffects.Copy, new Point(-1, -1), 1);
                // Disarmed after the drag, so a single press starts at most one drag.
                dragging = false;
            }
            base.OnPreviewMouseMove(e);
        }

        private void ListBoxItemMouseUp(object sender, MouseButtonEventArgs e)
        {
            dragging = false;
            base.OnPreviewMouseUp(e);
        }
        #endregion

        #region TreeView Drop Handling
        DragAdorner adorner;

        FrameworkElement _dragScope;
        public FrameworkElement DragScope
        {
            get { return _dragScope; }
            set { _dragScope = value; }
        }

        private bool isDragging;
        public bool IsDragging
        {
            get { return isDragging; }
            set { isDragging = value; }
        }

        /// <summary>
        /// Runs a complete in-process drag. It saves the scope's AllowDrop, attaches the feedback,
        /// drag-over, leave and continue handlers, and shows a ghost adorner scaled by 1/zoom to
        /// match the tiles' on-screen size. It then runs the blocking DoDragDrop and undoes every
        /// step.
        /// </summary>
        public void StartDragInProcAdorner(
              object sender,
              MouseEventArgs e,
              FrameworkElement dragScope,
              FrameworkElement theRep,
              bool orphanedRep,
              DataObject data,
              DragDropEffects effects,
              Point centerOn,
              double opacity)
        {
            DragScope = dragScope;
            // The previous AllowDrop is kept locally and restored once DoDragDrop returns.
            bool oldDrop = DragScope.AllowDrop;
            DragScope.AllowDrop = true;
            // Handlers are kept in locals so the exact same delegates can be detached afterwards.
            GiveFeedbackEventHandler feedbackhandler = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
            (sender as FrameworkElement).GiveFeedback += feedbackhandler;
            DragEventHandler draghandler = new DragEventHandler(DragScope_PreviewDragOver);
            DragScope.PreviewDragOver += draghandler;
            DragEventHandler leavehandler = new DragEventHandler(DragScope_DragLeave);
            DragScope.DragLeave += leavehandler;
            QueryContinueDragEventHandler querycontinuehandler = new QueryContinueDragEventHandler(DragScope_QueryContinueDrag);
            DragScope.QueryContinueDrag += querycontinuehandler;

            // The ghost takes the scale 1/zoom, so it matches the size of the tiles on screen.
            adorner = new DragAdorner(DragScope, theRep, orphanedRep, opacity, centerOn, 1.0/visualTree.Zoom);

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(DragScope);
            if (layer != null)

                layer.Add(adorner);

            // A second drag while one is running is refused with an exception.
            if (IsDragging)
            {
                throw new ApplicationException(FindResource("You can only drag one item!").ToString());
            }

            IsDragging = true;
            dragHasLeftScope = false;
            // Marks the drag as local, so the leave and drop handlers leave its cleanup to this
            // method.
            _weStartedDrag = true;

            // Does not return until the drop finishes or is cancelled. Everything after it is
            // cleanup.
            DragDrop.DoDragDrop((sender as FrameworkElement), data, effects);

            // Cleanup runs in the reverse order of setup: AllowDrop, adorner, then the handlers.
            DragScope.AllowDrop = oldDrop;

            if (layer != null)
            {
                layer.Remove(adorner);
            }
            adorner = null;

            (sender as FrameworkElement).GiveFeedback -= feedbackhandler;
            DragScope.DragLeave -= leavehandler;
            DragScope.QueryContinueDrag -= querycontinuehandler;
            DragScope.PreviewDragOver -= draghandler;

            IsDragging = false;
        }

        /// <summary>
        /// Sets up the ghost for a drag that began outside this application, such as files from the
        /// shell. No DoDragDrop loop runs here, so the state stays until StopDragAdorner.
        /// </summary>
        public void StartDragAdorner(
              object sender,
              FrameworkElement dragScope,
              FrameworkElement theRep,
              double opacity)
        {
            // Ignored while any drag is active, so repeated DragEnter events do not stack ghosts.
            if (IsDragging)
            {
                return;
            }
            DragScope = dragScope;
            // Kept in a field because StopDragAdorner restores it later, in another event.
            _previousDrop = DragScope.AllowDrop;
            DragScope.AllowDrop = true;
            DragEventHandler draghandler = new DragEventHandler(DragScope_PreviewDragOver);
            DragScope.PreviewDragOver += draghandler;
            DragEventHandler leavehandler = new DragEventHandler(DragScope_DragLeave);
            DragScope.DragLeave += leavehandler;
            QueryContinueDragEventHandler querycontinuehandler = new QueryContinueDragEventHandler(DragScope_QueryContinueDrag);
            DragScope.QueryContinueDrag += querycontinuehandler;

            // Same 1/zoom scaling as the in-process ghost.
            adorner = new DragAdorner(DragScope, theRep, true, opacity, new Point(-1, -1), 1d/visualTree.Zoom);

            AdornerLayer.GetAdornerLayer(DragScope).Add(adorner);

            IsDragging = true;
            dragHasLeftScope = false;
            // Marks the drag as external, so leave and drop tear it down.
            _weStartedDrag = false;
        }

        /// <summary>
        /// Tears down an external drag's ghost and handlers. It does nothing for in-process drags,
        /// which clean up after DoDragDrop returns.
        /// </summary>
        public void StopDragAdorner()
        {
            // Returns at once when no drag is active or when the drag is in-process.
            if (!IsDragging || _weStartedDrag)
            {
                return;
            }

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(DragScope);

            DragScope.AllowDrop = _previousDrop;
            layer.Remove(adorner);
            adorner = null;

            // New delegate instances still detach the earlier handlers, because delegate equality
            // compares target and method.
            DragScope.DragLeave -= new DragEventHandler(DragScope_DragLeave);
            DragScope.QueryContinueDrag -= new QueryContinueDragEventHandler(DragScope_QueryContinueDrag);
            DragScope.PreviewDragOver -= new DragEventHandler(DragScope_PreviewDragOver);
            IsDragging = false;
        }

        /// <summary>
        /// Removes an external drag's ghost before the drop handlers run.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            if (IsDragging && !_weStartedDrag)
            {
                StopDragAdorner();
            }
            base.OnPreviewDrop(e);
        }

        /// <summary>
        /// Turns off the system drag cursors, so the adorner ghost is the only feedback.
        /// </summary>
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        /// <summary>
        /// Cancels the drag once the pointer has truly left the scope.
        /// </summary>
        private void DragScope_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (dragHasLeftScope)
            {
                e.Action = DragAction.Cancel;
                e.Handled = true;
             }
        }

        /// <summary>
        /// Set by DragScope_DragLeave when the pointer exits the scope's content bounds, and reset
        /// when each drag starts.
        /// </summary>
        bool dragHasLeftScope;

        /// <summary>
        /// DragLeave also fires when moving between child elements. A real exit is counted only
        /// when the event comes from the scope itself with the point outside its content bounds.
        /// </summary>
        private void DragScope_DragLeave(object sender, DragEventArgs e)
        {
            // Counts a leave only when it comes from the scope itself with the point outside its
            // content bounds, then cancels the drag on the next continue query.
            if (e.OriginalSource == DragScope)
            {
                Point p = e.GetPosition(DragScope);
                Rect r = VisualTreeHelper.GetContentBounds(DragScope);
                if (!r.Contains(p))
                {
                    dragHasLeftScope = true;
                    e.Handled = true;
                }
            }

            // An external drag loses its ghost on any leave. DragEnterWorkspace builds a new one
            // if the pointer comes back.
            if (!_weStartedDrag)
            {
                StopDragAdorner();
            }
        }

        /// <summary>
        /// Moves the ghost to the pointer and scrolls the view when the pointer is near an edge.
        /// </summary>
        private void DragScope_PreviewDragOver(object sender, DragEventArgs args)
        {
            if (adorner != null)
            {
                adorner.X = args.GetPosition(DragScope).X;
                adorner.Y = args.GetPosition(DragScope).Y;
                AutoScrolling(args);
            }
        }

        /// <summary>
        /// Scrolls the view during a drag when the pointer sits in an edge zone: 120 px from the
        /// left, the right 5%, the bottom 5%, or 100 px from the top. Only the first matching zone
        /// acts per event. Each step pans by half a root tile.
        /// </summary>
        private void AutoScrolling(DragEventArgs args)
        {
            if (visualTree.Root == null)
                return;

            Point pt_MousePosition = args.GetPosition(this);
            int panTimes = 0;
            Point p = args.GetPosition(visualTree);

            // Steps scale with how far into the tree the pointer is. For example, at tree x 300
            // with a root tile 200 wide, offsetTimes is 3 and the loop runs 4 steps of 100 px.
            if (pt_MousePosition.X <= 120 && p.X > 0)
            {
                // Left edge: the step count scales with the pointer's distance from the tree's
                // left side.
                double offsetTimes = p.X * 2 / visualTree.Root.VisualNode.ActualWidth;
                for (; panTimes <= offsetTimes; panTimes++)
                {
                    // Each step reuses Pan with a simulated mouse moved half a tile, which shifts
                    // the scroll offset by that amount.
                    this.StartPan(pt_MousePosition);
                    pt_MousePosition.X += (visualTree.Root.VisualNode.ActualWidth) / 2;
                    this.Pan(pt_MousePosition);

                    p = args.GetPosition(visualTree);
                }
            }
            else if (pt_MousePosition.X >= this.ActualWidth * 0.95)
            {
                // Right edge: the count uses the distance to the tree's right side, and the
                // simulated mouse moves left.
                double offsetTimes = (visualTree.ActualWidth - p.X) * 2 / visualTree.Root.VisualNode.ActualWidth;
                for (; panTimes <= offsetTimes; panTimes++)
                {
                    this.StartPan(pt_MousePosition);
                    pt_MousePosition.X -= visualTree.Root.VisualNode.ActualWidth / 2;
                    this.Pan(pt_MousePosition);

                    p = args.GetPosition(visualTree);
                }
            }
            else if (p.Y > 0 && pt_MousePosition.Y >= this.ActualHeight * 0.95)
            {
                double offsetTimes = (visualTree.ActualHeight - p.Y) * 2 / visualTree.Root.VisualNode.ActualHeight;
                for (; panTimes <= offsetTimes; panTimes++)
                {
                    this.StartPan(pt_MousePosition);
                    pt_MousePosition.Y -= visualTree.Root.VisualNode.ActualHeight / 2;
                    this.Pan(pt_MousePosition);
                    p = args.GetPosition(visualTree);
                }
            }
            else if (p.Y > 0 && pt_MousePosition.Y <= 100)
            {
                double offsetTimes = p.Y * 2 / visualTree.Root.VisualNode.ActualHeight;
                for (; panTimes <= offsetTimes; panTimes++)
                {
                    this.StartPan(pt_MousePosition);
                    pt_MousePosition.Y += visualTree.Root.VisualNode.ActualHeight / 2;
                    this.Pan(pt_MousePosition);

                    p = args.GetPosition(visualTree);
                }
            }
        }

        /// <summary>
        /// On entering with files, the first file decides: an assembly always gets a ghost tile,
        /// and a part only when a tree exists. The ghost is a temporary node with a "Default"
        /// configuration. Otherwise, an assembly template over an empty workspace gets the copy
        /// cursor.
        /// </summary>
        private void DragEnterWorkspace(object sender, DragEventArgs e)
        {
            // The FileDrop data is null for drags that do not carry files, such as template drags.
            Array files = (Array)e.Data.GetData(DataFormats.FileDrop);
            if (files != null && files.Length >= 1)
            {
                string filename = (string)files.GetValue(0);
                // Only the first file is checked, even when several are dragged.
                if (TreehouseFileInterface.SolidWorksPath.IsFileSolidworksAssembly(filename) ||
                    (visualTree.Root != null && TreehouseFileInterface.SolidWorksPath.IsFileSolidworksPart(filename)))
                {
                    // Builds a throwaway tile for the file only so the drag has something to show;
                    // the drop does not reuse it.
                    VisualTreeNode dragNode = new VisualTreeNode(new DocumentNode(filename, true, true, Settings).AddConfiguration("Default", "", true, "", false), this);
                    StartDragAdorner(sender, this, dragNode, 0.75);
                }
                return;
            }

            // From here on the drag is not a file drag and must carry a DocumentTemplate.
            DocumentTemplate template = (DocumentTemplate)e.Data.GetData(typeof(DocumentTemplate));
            if (template == null || !template.IsAssembly)
                return;

            // A template is never dropped onto an existing tree, so no copy cursor is shown then.
            if (visualTree.Root != null)
                return;

            Mouse.PrimaryDevice.SetCursor(CopyCursor);
        }

        /// <summary>
        /// Handles a drop. A single assembly file is imported as a new tree, and a single file of
        /// any other kind goes through the other importer. Several files either warn that a tree
        /// must exist or list the unsupported ones. A non-file drop on an existing tree rebuilds
        /// node paths, and an assembly template on an empty workspace starts a new tree.
        /// </summary>
        private void DropNode(object sender, DragEventArgs e)
        {
            // The client can turn off dropping entirely.
            if (ClientInterface?.DisableDrop ?? false)
                return;

            Array files = (Array)e.Data.GetData(DataFormats.FileDrop);
            if (files != null)
            {
                string filename = (string)files.GetValue(0);
                // A single assembly file is checked before the generic single-file case, so it
                // goes through ImportDoc.
                if (files.Length == 1 && TreehouseFileInterface.SolidWorksPath.IsFileSolidworksAssembly(filename))
                {
                    ImportDoc(filename);
                    return;
                }
                // Any other single file, whatever its type, is handed to ImportNonSwDoc.
                if (files.Length == 1)
                {
                    ImportNonSwDoc(filename);
                    return;
                }
                // Several files with no tree loaded cannot be placed, so the user is told to use
                // one assembly or the template.
                if (visualTree.Root == null)
                {
                    ShowWarningDialog(FindResource("To create a Treehouse structure, select one assembly file or the assembly template.").ToString(), "");
                    return;
                }

                // Collects the names of dropped files that are neither parts nor assemblies, one
                // per line, for the warning.
                string unsupportedFiles = "";
                foreach (string file in files)
                {
                    if (!TreehouseFileInterface.SolidWorksPath.IsFileSolidworksPartOrAssembly(file))
                    {
                        unsupportedFiles = unsupportedFiles + Path.GetFileName(file) + "\n";
                    }
                }
                if (unsupportedFiles != "")
                {
                    ShowWarningDialog(FindResource("Treehouse does not support one or more of the selected file types. Select part and assembly files to import.").ToString(), unsupportedFiles);
                }
                return;
            }

            // Tile drags within an existing tree end up here, and the paths are rebuilt to match
            // the new structure. During a client refresh this is skipped, and the template checks
            // below run instead.
            if (visualTree.Root != null)
            {
                if (!(ClientInterface?.InRefreshTree ?? false))
                {
                    BuildNodePaths();
                    return;
                }
            }

            DocumentTemplate template = (DocumentTemplate)e.Data.GetData(typeof(DocumentTemplate));
            if (template == null || !template.IsAssembly)
                return;

            // A new root built from the template becomes the tree, at zoom 1, with its name
            // highlighted for editing.
            DocumentNode rootNode = new DocumentNode(template, true, Settings);
            visualTree.SetTree(rootNode, "");
            // The root's name starts highlighted for editing.
            visualTree.Root.VisualNode.StartWithNameHighlighted = true;
            ShowNextStepMessage();
            NewDocZoom();
        }

        /// <summary>
        /// Reuses the existing-file list dialog as an OK-only warning. The file list appears only
        /// when one is given. The dialog is centered across this control's width, 200 px from the
        /// top, and shown modally.
        /// </summary>
        private void ShowWarningDialog(string msgText, string fileList = "")
        {
            ExistingFileList efl = new ExistingFileList();
            efl.FileMessageText = msgText;
            efl.YesNoButtonPanel.Visibility = Visibility.Collapsed;
            efl.OkButtonPanel.Visibility = Visibility.Visible;
            efl.FileQuestion.Visibility = Visibility.Collapsed;
            efl.FileList.Visibility = Visibility.Collapsed;
            // Positioned from this control's width, so it appears centered over the viewer.
            efl.Left = (this.ActualWidth - efl.Width) / 2;
            efl.Top = 200;
            if (!string.IsNullOrEmpty(fileList))
            {
                efl.FileList.Visibility = Visibility.Visible;
                efl.FileListText = fileList;
            }
            efl.ShowDialog();
        }

        /// <summary>
        /// Hides the assembly bubble if it is showing.
        /// </summary>
        public void HideAssemblyMessage()
        {
            if (this.AssemblyBubble.Visibility != Visibility.Visible)
                return;

            this.AssemblyBubble.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the next-step bubble unless quick help is off, or the app has run
        /// ShowBubblesForNRuns times or more and part templates exist. For example, run 2 shows it,
        /// and run 5 still shows it when no part template was found.
        /// </summary>
        public void ShowNextStepMessage()
        {
            // Suppressed when quick help is off, or when enough runs have passed and part
            // templates exist.
            if (!settings.ShowQuickHelp ||
                (settings.NumberOfApplicationRuns >= ShowBubblesForNRuns && templatePicker.PartTemplates.Count > 0))
                return;

            if (this.NextStepBubble.Visibility == Visibility.Visible)
                return;

            this.NextStepBubble.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the next-step bubble if it is not already hidden.
        /// </summary>
        public void HideNextStepMessage()
        {
            if (this.NextStepBubble.Visibility == Visibility.Hidden)
                return;

            this.NextStepBubble.Visibility = Visibility.Hidden;
        }
        #endregion

        /// <summary>
        /// Rebuilds every visual from the current root document, with an empty configuration name.
        /// </summary>
        public void ResetTreeVisual()
        {
            if (visualTree.Root == null)
                return;

            DocumentNode myNode = visualTree.Root.VisualNode.Node;
            visualTree.SetTree(myNode, "");
        }

        #region Print Tree
        /// <summary>
        /// Drawers are hidden before printing, so the printed tree shows only the main tiles.
        /// </summary>
        public void PrintTree()
        {
            if (visualTree.Root == null)
                return;

            // Hides every drawing drawer before printing, so the printed tree shows only the main
            // tiles.
            this.VisualTree.HideAllDrawingDrawers();

            PrintHelper.PrintTree(this.visualTree);
        }

        public void PrintDisplayTree(bool IsPrintPreview)
        {
            if (visualTree.Root == null)
                return;

            this.VisualTree.HideAllDrawingDrawers();

            PrintHelper.PrintDisplayTree(this);
        }

        public void PrintPreviewTree(Point point)
        {
            this.VisualTree.HideAllDrawingDrawers();

            PrintHelper.PrintPreviewTree(this, point);
        }

        #endregion

        #region New/Save Structure
        //Start with empty document with 1 configuration and no doc (title untitled)
        public void StartNewDocument()
        {
            // Cancelling, or a cancelled save, leaves the current document untouched.
            bool okay = CheckIfOkayToCloseAndSaveChanges(FindResource("Save assembly hierarchy before starting a new document?").ToString());
            if (!okay)
                return;

            openFile = "";
            SetTitleFromFilename(FindResource("Untitled").ToString());

            // Template instance counters are reset, so new tiles in the fresh document count from
            // zero.
            if (templates != null)
            {
                foreach (DocumentTemplate template in templates)
                {
                    template.NumberOfTemplateInstances = 0;
                }
            }

            // Clears the tree, resets the zoom to 1 and empties the selection.
            this.VisualTree.ClearTree(true, true);

            visualTree.Zoom = 1;

            this.ClearAllSelections();
            FirstDrawerClicked = false;
        }

        /// <summary>
        /// Only the file name part is used, so "C:\jobs\a.asmtree" shows as "a.asmtree". The
        /// hosting window's title is updated when there is one.
        /// </summary>
        public void SetTitleFromFilename(string filename)
        {
            string filenameOnly = Path.GetFileName(filename);
            this.Title = FindResource("Treehouse").ToString() + " - " + filenameOnly;

            Window win = Window.GetWindow(this);
            if (win != null)
                win.Title = this.Title;

        }

        /// <summary>
        /// Adds a trailing '*' when the document is changed and removes it when it is not. Calling
        /// twice with the same value changes nothing more.
        /// </summary>
        public void SetTitleFilenameDamageIndicator(bool damaged)
        {
            if (string.IsNullOrWhiteSpace(this.Title))
                return;

            // Checked against the last character so the mark is added at most once.
            if (damaged && Title[Title.Length-1] != '*')
            {
                this.Title = this.Title + '*';
            }
            else if(!damaged && Title[Title.Length-1] == '*')
            {
                this.Title = this.Title.Substring(0, Title.Length - 1);
            }
        }

        /// <summary>
        /// Imports drawings for the loaded tree from the configured folders, when the setting
        /// allows it. The wait cursor shows because the call runs on the UI thread.
        /// </summary>
        public void ImportDrawings()
        {
            if (visualTree.Root == null || !settings.ImportDrawingsWithModels)
                return;

            // The wait cursor covers the whole import, since this call blocks.
            Cursor = Cursors.Wait;
            TreehouseFileInterface.SWDocumentImporter docImporter = new TreehouseFileInterface.SWDocumentImporter(Settings);
            docImporter.ImportDrawings(settings.DrawingFolderLocations, visualTree.Root.VisualNode.Node);
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Writes three objects in a fixed order: a serialization helper, the root configuration
        /// name, and the root document node. An empty document writes an empty string and a new
        /// node instead. The reading side must read them in the same order.
        /// </summary>
        public void SaveTree(string filename)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            Stream stream = new FileStream(filename, FileMode.Create, FileAccess.Write);
            // The helper goes first, so it is in place before the node graph is written.
            formatter.Serialize(stream, new SerializationHelper());
            formatter.Serialize(stream, visualTree.RootConfiguration?.Name ?? string.Empty);
            formatter.Serialize(stream, visualTree.Root?.VisualNode.Node ?? new DocumentNode(Settings));
            stream.Close();
            // Reset after writing, so the next save starts from fresh helper state.
            SerializationHelper.ResetSingleton();

            // A successful save marks the root as unchanged, which TreeChangedSinceSave reads.
            if (visualTree.Root?.VisualNode?.Node != null)
                visualTree.Root.VisualNode.Node.ChangedSinceSave = false;
        }

        /// <summary>
        /// Opens an .asmtree file asynchronously. It clears the tree, starts a reader thread with
        /// the file name, this thread's dispatcher, the completion callback and the settings, then
        /// shows the wait display. DocumentNodeReadComplete hides the display when the read is
        /// done.
        /// </summary>
        public void OpenTree(string filename)
        {
            try
            {
                // Files with another extension, or that do not exist, are ignored.
                if (Path.GetExtension(filename).ToLower() != ".asmtree" || !File.Exists(filename))
                    return;

                // Nothing happens unless the CAD application is installed.
                if (!TreehouseFileInterface.SWUtils.IsSWInstalled())
                    return;

                // The tree is cleared up front, so a failed read leaves an empty workspace.
                visualTree.ClearTree(true, false);

                // The four thread arguments are packed into one object array, because
                // ParameterizedThreadStart takes a single object.
                Thread readThread = new Thread(new ParameterizedThreadStart(DocumentNode.ReadDocumentNodeTreeAndThenInvoke));
                readThread.Start(new object[] { filename, Dispatcher.FromThread(Thread.CurrentThread), new DocumentNode.DocumentNodeReadCompleteDelegateType(DocumentNodeReadComplete), Settings });
                // The wait display turns off interaction until the completion callback hides it.
                ShowWaitDisplay(string.Format(FindResource("Opening {0}").ToString(), Path.GetFileNameWithoutExtension(filename)), true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Completion callback for OpenTree. It always hides the wait display first. A null root
        /// ends there. A root whose connection setup fails is reported and dropped. Otherwise the
        /// tree is shown, marked unchanged and fitted, unless a client refresh is in progress.
        /// </summary>
        public void DocumentNodeReadComplete(DocumentNode newRoot, string rootConfigName)
        {
            try
            {
                HideWaitDisplay();
                if (newRoot == null)
                    return;

                try
                {
                    // Failures are reported with the exception's text, and the load is dropped.
                    newRoot.SetConnectedToRoot(newRoot);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(FindResource("Could not open assembly hierachy because:").ToString() + "\n" + ex.Message, FindResource("Treehouse").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Cleared before SetTree, so a freshly opened file does not count as changed.
                newRoot.ChangedSinceSave = false;
                visualTree.SetTree(newRoot, rootConfigName);
                // During a client refresh the view keeps its current zoom and position.
                if (!(ClientInterface?.InRefreshTree ?? false))
                    FitView();
            }
            catch (Exception ex)
            {
                // Closes the client's loading window on that window's own thread before passing
                // the error on.
                Dispatcher.FromThread(ClientInterface.loadingPopupThread).Invoke(new Action(ClientInterface.loadingWindow.Close));
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Waits half a second without blocking the UI thread, then closes the client's loading
        /// window on its own thread if that thread is still running.
        /// </summary>
        private async void CloseLoadingPopUp()
        {
            // Resumes on the UI thread after the delay.
            await System.Threading.Tasks.Task.Delay(500);
            if (ClientInterface.loadingPopupThread.IsAlive)
            {
                Dispatcher.FromThread(ClientInterface.loadingPopupThread).Invoke(new Action(ClientInterface.loadingWindow.Close));
            }
        }

        /// <summary>
        /// Imports a single assembly as a new tree in the background, after offering to save. Any
        /// external drag ghost is removed first, because this runs from a drop.
        /// </summary>
        public void ImportDoc(string filename)
        {
            if (!TreehouseFileInterface.SolidWorksPath.IsFileSolidworksAssembly(filename))
                return;

            if (!CheckIfOkayToCloseAndSaveChanges(FindResource("Save assembly hierarchy before importing document?").ToString()))
                return;

            // Removes the ghost left by an external file drag before the tree is cleared.
            StopDragAdorner();
            visualTree.ClearTree(true, false);
            FirstDrawerClicked = false;

            string[] filenames = new string[] { filename };
            TreehouseFileInterface.SWDocumentImporter docImporter = new TreehouseFileInterface.SWDocumentImporter(Settings);
            ShowImportingWaitDisplay(Path.GetFileName(filename));
            // The importer calls DocumentImportCompleted through this thread's dispatcher when it
            // finishes.
            docImporter.GetDocumentTreeAndInvokeWhenFinished(filenames, Dispatcher.FromThread(Thread.CurrentThread), new TreehouseFileInterface.SWDocumentImporter.DocumentImportDelegateType(DocumentImportCompleted));
        }

        /// <summary>
        /// The same import sequence as ImportDoc, without the assembly type check.
        /// </summary>
        private void ImportNonSwDoc(string filename)
        {
            if (!CheckIfOkayToCloseAndSaveChanges(FindResource("Save assembly hierarchy before importing document?").ToString()))
                return;

            StopDragAdorner();
            visualTree.ClearTree(true, false);
            FirstDrawerClicked = false;

            string[] filenames = new string[] { filename };
            TreehouseFileInterface.SWDocumentImporter docImporter = new TreehouseFileInterface.SWDocumentImporter(Settings);
            ShowImportingWaitDisplay(Path.GetFileName(filename));
            docImporter.GetDocumentTreeAndInvokeWhenFinished(filenames, Dispatcher.FromThread(Thread.CurrentThread), new TreehouseFileInterface.SWDocumentImporter.DocumentImportDelegateType(DocumentImportCompleted));
        }

        /// <summary>
        /// Completion callback for both importers. An error text aborts with a message. Otherwise
        /// the document becomes the root, its folder is remembered, names are fixed up, and the
        /// tree is built and fitted. Exceptions from the whole sequence are swallowed.
        /// </summary>
        private void DocumentImportCompleted(DocumentNode importedDocument, string errors)
        {
            try
            {
                HideWaitDisplay();
                // Any error text from the importer stops the load after showing it.
                if (errors != "")
                {
                    MessageBox.Show(errors);
                    return;
                }

                if (importedDocument != null)
                {
                    try
                    {
                        importedDocument.IsRoot = true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(FindResource("Could not open assembly hierachy because:").ToString() + "\n" + ex.Message, FindResource("Treehouse").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // Remembered so OpenFolderButton_Click opens the last import folder.
                    ClientInterface.VisualTreeViewer.Settings.LastImportDirectory = Path.GetDirectoryName(importedDocument.ExistingFullPath);
                    importedDocument.ChangedSinceSave = false;
                    // Must run before SetTree, so the tiles are built with the updated file names.
                    UpdateNodeNames(importedDocument);

                    // The tree is always built with suppressed documents shown. If the user had
                    // them hidden, the setting is restored afterwards and
                    // DisplaySuppressedDocuments hides them again.
                    bool suppressedDocsToggled = false;
                    if (!Settings.DisplaySuppressedDocs)
                    {
                        Settings.DisplaySuppressedDocs = !Settings.DisplaySuppressedDocs;
                        suppressedDocsToggled = true;
                    }

                    // At this point DisplaySuppressedDocs is true whatever the user chose.
                    visualTree.SetTree(importedDocument, "");

                    if (suppressedDocsToggled)
                    {
                        Settings.DisplaySuppressedDocs = !Settings.DisplaySuppressedDocs;
                        DisplaySuppressedDocuments(Settings.DisplaySuppressedDocs);
                    }
                    FitView();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns true when the caller may discard the current document. An unchanged tree passes
        /// without a prompt, No passes without saving, and Cancel fails. Yes saves first and fails
        /// only when the save dialog was cancelled.
        /// </summary>
        public bool CheckIfOkayToCloseAndSaveChanges(string question)
        {
            if (!TreeChangedSinceSave)
                return true;

            // A three-way prompt: Yes saves first, No discards the changes, Cancel keeps the
            // document.
            MessageBoxResult result = MessageBox.Show(question, FindResource("Treehouse").ToString(), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // SaveStructure returns true only for a cancelled dialog, which here means "not
                // okay".
                if (SaveStructure(false))
                    return false;
            }
            else if (result == MessageBoxResult.Cancel)
            {
                return false;
            }
            return true;
        }

        public void UpdateToolTips()
        {
            templatePicker.UpdateToolTips();
            if (visualTree.Root != null)
                visualTree.Root.UpdateToolTips();
        }

        /// <summary>
        /// Offers to save, then opens the chosen file. The dialog starts in the folder of the last
        /// accessed file, and any failure in the sequence is swallowed.
        /// </summary>
        public void OpenStructure()
        {
            try
            {
                bool okay = CheckIfOkayToCloseAndSaveChanges(FindResource("Save assembly hierarchy before opening?").ToString());
                if (!okay)
                    return;

                // The filter lists tree files first, then assemblies, then all files, and all
                // three are handled by OpenStructure.
                Forms.OpenFileDialog fileDialog = new Forms.OpenFileDialog();
                fileDialog.Filter = ".asmtree|*.asmtree|.sldasm|*.sldasm|All files (*.*)|*.*";
                fileDialog.Title = FindResource("Open Assembly Hierarchy").ToString();
                fileDialog.CheckFileExists = true;
                if (Settings.LastAccessedFile != "")
                    fileDialog.InitialDirectory = Path.GetDirectoryName(settings.LastAccessedFile); ;
                if (fileDialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    this.OpenStructure(fileDialog.FileName);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Chooses how to open by extension. An assembly is imported, any other non-tree file goes
        /// to the other importer, and an .asmtree is read in the background after a read-only
        /// check. Each route records the file as last accessed.
        /// </summary>
        public void OpenStructure(string filename)
        {
            //filename error check
            if (string.IsNullOrWhiteSpace(filename)) return;
            string ext = Path.GetExtension(filename).ToLower();

            // A missing file is ignored without a message.
            if (!File.Exists(filename))
                return;

            //If we double clicked a SW assembly, then tell SolidWorks to import it and add it to our structure
            if (ext == ".sldasm")
            {
                // An assembly is imported, not opened, so openFile stays unset and the next save
                // asks for a name.
                this.ImportDoc(filename);
                this.settings.LastAccessedFile = filename;
                return;
            }

            //If it's a file in any other file type, then we'll import it according to other important rules
            if (ext != ".asmtree")
            {
                this.ImportNonSwDoc(filename);
                this.settings.LastAccessedFile = filename;
                return;
            }

            // A read-only tree file asks first, unless the user chose not to be asked again.
            if ((File.GetAttributes(filename) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly &&
                !Settings.DontShowOpenReadOnlyFileMessageAgain)
            {
                ConfirmationDialog cd = new ConfirmationDialog();
                cd.MessageText = string.Format(FindResource("File {0} is not available for write access").ToString(), filename);
                cd.ConfirmationText = FindResource("Would you like to open the file with read-only access?").ToString();

                // Declining the confirmation stops the open.
                if (false == cd.ShowDialog())
                {
                    return;
                }

                if (cd.DontShowAgainCheck.IsChecked == true)
                {
                    Settings.DontShowOpenReadOnlyFileMessageAgain = true;
                }
            }


            // openFile and the title are set right after the read starts, while the load is still
            // running in the background.
            Settings.LastAccessedFile = filename;
            this.OpenTree(filename);
            this.openFile = filename;
            this.SetTitleFromFilename(this.openFile);
        }

        /// <summary>
        /// Writes the tree, asking for a file name when none is set or when a dialog is forced.
        /// Returns true only when the user cancelled the dialog, so callers can tell "do not
        /// continue" apart from "saved" or "nothing to save".
        /// </summary>
        public bool SaveStructure(bool forceFileDialog)
        {
            if (this.visualTree.Root == null)
                return false;
            // Both sides are evaluated, and either one shows the dialog.
            if (this.openFile == "" | forceFileDialog)
            {
                System.Windows.Forms.SaveFileDialog saveFile = new Forms.SaveFileDialog();
                saveFile.Filter = ".asmtree|*.asmtree";
                saveFile.Title = FindResource("Save Assembly Hierarchy").ToString();
                if (Settings.LastAccessedFile != "")
                    saveFile.InitialDirectory = Path.GetDirectoryName(settings.LastAccessedFile);

                // Starts as Cancel, so a dialog failure counts as cancelled and returns true.
                var result = Forms.DialogResult.Cancel;
                try
                {
                    result = saveFile.ShowDialog();
                }
                catch (Win32Exception) { }

                // The chosen name becomes the open file and the title before the data is written.
                if (result == Forms.DialogResult.OK)
                {
                    this.openFile = saveFile.FileName;
                    Settings.LastAccessedFile = saveFile.FileName;
                    this.SetTitleFromFilename(openFile);
                    this.SaveTree(saveFile.FileName);
                }
                else if (result == Forms.DialogResult.Cancel)
                {
                    // The only true result, telling callers to stop what they were doing.
                    return true;
                }
            }
            else
            {
                this.SaveTree(openFile);
            }
            // Reached after a save, and also for dialog results other than OK or Cancel.
            return false;
        }

        /// <summary>
        /// Creating the exporter performs the Excel export for the whole tree.
        /// </summary>
        public void ExportStructureToExcel()
        {
            if (this.visualTree.Root == null)
                return;

            // Constructing the exporter runs the export itself.
            new ExcelExporter(this.visualTree.Root.VisualNode.Node, this.ClientInterface);
        }

        /// <summary>
        /// Prepares and starts the export of the tree to document files. It first requires every
        /// new node to have a destination, then classifies each node for backup, existing targets
        /// and missing templates. After the user settles any overwrites, templates and backups, the
        /// export runs on a background worker, and a cancel at any point resets the overwrite
        /// decisions.
        /// </summary>
        public void ExportStructure()
        {
            if (this.visualTree.Root == null)
                return;

            DocumentNode rootNode = this.visualTree.Root.VisualNode.Node;

            // The queue is reused by the second pass and is empty again when this loop ends.
            Queue<DocumentNode> nodes = new Queue<DocumentNode>();
            nodes.Enqueue(rootNode);

            string nodesWithoutSaveAsNewDoc = "";
            bool nodsHaveNoPathAndNotNew = false;

            while (nodes.Count > 0)
            {
                DocumentNode dn = nodes.Dequeue();
                // A node needs a destination when it is neither existing nor saved as new and has
                // an empty SaveAsNewPath.
                if (!dn.IsExistingDocument && !dn.IsSaveAsNewDoc && dn.SaveAsNewPath == string.Empty)
                {
                    nodesWithoutSaveAsNewDoc = nodesWithoutSaveAsNewDoc + dn.Filename + "\n";
                    nodsHaveNoPathAndNotNew = true;
                }
                foreach (DocumentNode child in dn.ConfigurationChildren())
                {
                    nodes.Enqueue(child);
                }
            }

            // The export stops with a list of the nodes missing a destination.
            if (nodsHaveNoPathAndNotNew && !string.IsNullOrEmpty(nodesWithoutSaveAsNewDoc))
            {
                ExistingFileList efl = new ExistingFileList();
                efl.YesNoButtonPanel.Visibility = Visibility.Collapsed;
                efl.OkButtonPanel.Visibility = Visibility.Visible;
                efl.FileMessageText = TreehouseFileInterface.StringUtils.FindResource("The following files do not have the Destination folder path set. Please set the Destination folder path(s) for these file(s).").ToString();
                efl.FileListText = nodesWithoutSaveAsNewDoc;
                efl.FileQuestion.Visibility = Visibility.Collapsed;
                efl.Left = (this.ActualWidth - efl.Width) / 2;
                efl.Top = 200;
                efl.ShowDialog();
                return;
            }

            //this is for backup
            int numberOfModelExports = 0;
            // These flags and lists collect the results of the classification pass for the prompts
            // that follow.
            bool existingFile = false;
            bool needsBackup = false;
            TreehouseModel.HashSet<DocumentNode> foundBackupNodes = new TreehouseModel.HashSet<DocumentNode>();
            List<ExportConflict> overwriteWarning = new List<ExportConflict>();

            // The root's destination is the export folder, and it is also remembered as the last
            // export location.
            string newFilepath = rootNode.SaveAsNewPath;
            Settings.LastExportDirectory = newFilepath;

            // A trailing separator is added, so path + filename joins correctly. For example,
            // "C:\out" becomes "C:\out\".
            if (!newFilepath.EndsWith("\\") && !newFilepath.EndsWith("/"))
                newFilepath += "\\";

            // Second breadth-first pass, reusing the same queue.
            nodes.Enqueue(rootNode);
            while (nodes.Count > 0)
            {
                DocumentNode dn = nodes.Dequeue();
                // Each node's own destination is normalized the same way, in place.
                if (!dn.SaveAsNewPath.EndsWith("\\") && !dn.SaveAsNewPath.EndsWith("/"))
                    dn.SaveAsNewPath += "\\";

                // Only undecided nodes are classified, and only their children are queued, so a
                // node already decided cuts off its subtree from this pass.
                if (dn.OverwriteAction == DocumentNode.OverwriteActionType.Unknown)
                {
                    ExportConflict eOut = new ExportConflict(dn);
                    // Existing documents with changes will be rewritten and become backup
                    // candidates.
                    if (dn.IsExistingDocument)
                    {
                        if (dn.ThisExistingNodeContainsChanges)
                        {
                            foundBackupNodes.Add(dn);
                            if (dn.NumberOfConfigurationsThatContainChanges > 0)
                                needsBackup = true;
                        }
                    }
                    else //new doc
                    {
                        // A new document whose target file already exists is a conflict. Otherwise
                        // it is marked to be written without overwriting.
                        if (File.Exists(dn.SaveAsNewPath + dn.Filename))
                        {
                            eOut.fileExists = true;
                            existingFile = true;
                        }
                        else
                        {
                            // The new node is counted and marked Leave, since its target file does
                            // not exist yet.
                            ++numberOfModelExports;
                            dn.OverwriteAction = DocumentNode.OverwriteActionType.Leave;
                        }
                    }

                    // A new node built from a template needs that template file on disk.
                    if (!dn.IsExistingDocument && !dn.IsSaveAsNewDoc && !File.Exists(dn.Template.TemplatePath))
                    {
                        eOut.templateMissing = true;
                    }

                    if (eOut.fileExists || eOut.templateMissing)
                    {
                        overwriteWarning.Add(eOut);
                    }

                    // Children come from the node's configuration children, the same source as the
                    // first pass.
                    foreach (DocumentNode child in dn.ConfigurationChildren())
                    {
                        nodes.Enqueue(child);
                    }
                }

            }

            // The overwrite prompts run only when some target file already exists.
            if (existingFile)
            {
                string efl = "";
                foreach (ExportConflict ec in overwriteWarning)
                {
                    // A node saved as new whose target equals its own source file, compared
                    // case-insensitively, cannot be exported to that folder, and the export stops.
                    if(ec.node.IsSaveAsNewDoc && ec.node.ExistingFullPath.ToLower()==(ec.node.SaveAsNewPath+ec.node.Filename).ToLower())
                    {
                        efl = efl + ec.node.Filename + "\n";
                    }
                }
                if(!string.IsNullOrEmpty(efl))
                {
                    ExistingFileList eflist = new ExistingFileList();
                    eflist.YesNoButtonPanel.Visibility = Visibility.Collapsed;
                    eflist.OkButtonPanel.Visibility = Visibility.Visible;
                    eflist.FileMessageText = TreehouseFileInterface.StringUtils.FindResource("The following files are in the selected export folder:").ToString();
                    eflist.FileListText = efl;
                    eflist.FileQuestionText = TreehouseFileInterface.StringUtils.FindResource("To continue the Treehouse export please select a different export folder.").ToString();
                    eflist.Left = (this.ActualWidth - eflist.Width) / 2;
                    eflist.Top = 200;
                    eflist.ShowDialog();
                    return;
                }
                
                // For ordinary conflicts, the user confirms overwriting the listed files.
                ExistingFileList efList = new ExistingFileList();
                string fileList = "";
                foreach (ExportConflict ec in overwriteWarning)
                {
                    if(ec.fileExists)
                    {
                        fileList = fileList + ec.node.Filename + "\n";
                    }
                }
                efList.cancelButton.Visibility = Visibility.Collapsed;
                efList.FileMessageText = FindResource("The following files are in the selected export folder:").ToString();
                efList.FileListText = fileList;
                efList.FileQuestionText = FindResource("To continue Treehouse will overwrite these files. Do you want to continue?").ToString();
                efList.Left = (this.ActualWidth - efList.Width) / 2;
                efList.Top = 200;
                // A false result is No, and it abandons the export with the decisions reset.
                bool? fli = efList.ShowDialog();
                if (fli == false)
                {
                    rootNode.ResetOverwriteAction();
                    return;
                }
            }

            // Maps each missing template path to the replacement the user picked, so every node
            // sharing a missing template is asked about only once.
            Dictionary<string, string> templateMapping = new Dictionary<string, string>();
            foreach (ExportConflict ec in overwriteWarning)
            {
                if (ec.fileExists)
                {
                    ec.node.OverwriteAction = DocumentNode.OverwriteActionType.Overwrite;
                }

                // Rechecked here, because an earlier answer may already have repointed this node's
                // template.
                if (ec.templateMissing && !File.Exists(ec.node.Template.TemplatePath))
                {
                    DocumentNode dn = ec.node;
                    // A replacement already picked for this missing path is reused without asking.
                    if (templateMapping.ContainsKey(dn.Template.TemplatePath))
                    {
                        dn.Template.TemplatePath = templateMapping[dn.Template.TemplatePath];
                    }
                    else if (MessageBox.Show(string.Format(FindResource("Template {0} was not found on disk. Do you want to try to locate it?").ToString(), Path.GetFileName(dn.Template.TemplatePath)), FindResource("Template not found.").ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        bool templateLocated = false;
                        // Repeats until the user picks an existing file with the same template
                        // extension, or cancels the export.
                        while (templateLocated == false)
                        {
                            Forms.OpenFileDialog fileDialog = new Forms.OpenFileDialog();
                            string filter = Path.GetExtension(dn.Template.TemplatePath).ToLower();
                            fileDialog.Filter = filter + "|*" + filter;
                            fileDialog.Title = FindResource("Open Assembly Hierarchy").ToString();
                            fileDialog.CheckFileExists = true;
                            fileDialog.FileName = dn.Template.TemplatePath;
                            if (fileDialog.ShowDialog() == Forms.DialogResult.OK)
                            {
                                if (!File.Exists(fileDialog.FileName))
                                {
                                    MessageBox.Show(FindResource("Selected file does not exist. Please select another.").ToString(), FindResource("Invalid file.").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                                else if (Path.GetExtension(fileDialog.FileName).ToLower() != filter)
                                {
                                    MessageBox.Show(string.Format(FindResource("Please select a file of the same template type ({0}).").ToString(), filter), FindResource("Invalid file.").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                                else
                                {
                                    // The pick is recorded for later nodes that share the same
                                    // missing path, then applied to this node.
                                    templateMapping[dn.Template.TemplatePath] = fileDialog.FileName;
                                    dn.Template.TemplatePath = fileDialog.FileName;
                                    templateLocated = true;
                                }
                            }
                            else
                            {
                                rootNode.ResetOverwriteAction();
                                return;
                            }
                        }
                    }
                    else
                    {
                        rootNode.ResetOverwriteAction();
                        return;
                    }
                }
            }

            // Existing documents with changes trigger a backup prompt before the export.
            bool doBackup = false;
            string backupPath = "";
            // The prompt lists every existing document that the export will rewrite.
            if (foundBackupNodes.Count > 0)
            {
                ExistingFileList efList = new ExistingFileList();
                string fileList = "";
                foreach (DocumentNode dn_overwrite in foundBackupNodes)
                {
                    fileList = fileList + dn_overwrite.Filename + "\n";
                }
                efList.FileMessageText = FindResource("The following existing files will be altered by Treehouse and saved in the latest version of SOLIDWORKS available on this computer:").ToString();
                efList.FileListText = fileList;
                efList.FileQuestionText = FindResource("Would you like to backup these files before continuing?").ToString();
                if (needsBackup)
                {
                    efList.FileQuestionText = efList.FileQuestionText + "\n\n" + FindResource("Note: Any components that have been added to existing documents cannot be removed from within Treehouse after export.").ToString();
                }
                
                efList.Left = (this.ActualWidth - efList.Width) / 2;
                efList.Top = 200;
                // Any result other than false counts as Yes. False with NoButtonPressed skips the
                // backup, and false otherwise abandons the export.
                bool? fli = efList.ShowDialog();
                // Yes asks for a backup folder, and cancelling that folder picker abandons the
                // export.
                if (fli != false)
                {
                    doBackup = true;
                    FolderSelectDialog folderpicker = new FolderSelectDialog();
                    if (Settings.LastExportDirectory != "")
                        folderpicker.InitialDirectory = Settings.LastExportDirectory;
                    folderpicker.Description = FindResource("Select destination folder for backup.").ToString();
                    IntPtr ownerWindow = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

                    // The folder picker is owned by the process's main window.
                    if (!folderpicker.ShowDialog(ownerWindow))
                    {
                        rootNode.ResetOverwriteAction();
                        return;
                    }
                    backupPath = folderpicker.SelectedPath;
                    if (!backupPath.EndsWith("\\") && !backupPath.EndsWith("/"))
                        backupPath += "\\";
                }
                else if (!efList.NoButtonPressed)
                {
                    rootNode.ResetOverwriteAction();
                    return;
                }
            }


            // The wait display turns off interaction until ExportThreadDone hides it.
            ShowExportingWaitDisplay();

            // The export runs on a background worker, and completion comes back to
            // ExportThreadDone on the UI thread.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(ExportThreadStart);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ExportThreadDone);
            bw.RunWorkerAsync(new ExportArguments(newFilepath, rootNode, doBackup, foundBackupNodes, backupPath));
        }

        /// <summary>
        /// Runs on the worker thread. It first copies each backup node into the backup folder,
        /// asking before replacing a file already there. It then exports the whole tree. The result
        /// is true only when everything succeeded, and every failure leaves its text in
        /// ExportMessage.
        /// </summary>
        private void ExportThreadStart(object sender, DoWorkEventArgs e)
        {
            ExportArguments ea = e.Argument as ExportArguments;
            if (ea == null)
            {
                e.Result = false;
                return;
            }
            // Backups are made before anything is exported.
            if (ea.doBackup)
            {
                foreach (DocumentNode dn in ea.nodesToBackup)
                {
                    // Copying a file onto itself is refused, compared case-insensitively.
                    if (dn.ExistingFullPath.ToLowerInvariant() == (ea.backupPath + dn.Filename).ToLowerInvariant())
                    {
                        ExportMessage = string.Format(this.FindResource("Cannot backup {0} because the destination folder is the same as the source.").ToString(), dn.Filename);
                        e.Result = false;
                        return;
                    }
                    // No skips just this backup, Cancel stops the export, and Yes deletes the old
                    // copy so the copy below can write.
                    if (File.Exists(ea.backupPath + dn.Filename))
                    {
                        MessageBoxResult mbr = MessageBox.Show(string.Format(this.FindResource("Note: {0} already exists in backup directory. Overwrite?").ToString(), dn.Filename), this.FindResource("Treehouse").ToString(), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (mbr == MessageBoxResult.No)
                        {
                            continue;
                        }
                        else if (mbr == MessageBoxResult.Cancel)
                        {
                            ExportMessage = "";
                            e.Result = false;
                            return;
                        }
                        else
                        {
                            try
                            {
                                File.Delete(ea.backupPath + dn.Filename);
                            }
                            catch (Exception ex)
                            {
                                ExportMessage = string.Format(this.FindResource("Could not overwrite {0} because:").ToString(), dn.Filename) + "\n" + ex.Message;
                                e.Result = false;
                                return;
                            }
                        }
                    }
                    try
                    {
                        TreehouseFileInterface.SolidWorksIOHelper.SendStatusUpdate(string.Format(this.FindResource("Backing up {0}").ToString(), dn.Filename));
                        // The copy does not overwrite, which is why an existing backup file is
                        // deleted first.
                        File.Copy(dn.ExistingFullPath, ea.backupPath + dn.Filename, false);
                    }
                    catch (Exception exc)
                    {
                        ExportMessage = string.Format(this.FindResource("Failed to backup: {0}").ToString(), exc.Message);
                        e.Result = false;
                        return;
                    }
                }
            }


            // Clears the progress sub message before the export starts.
            TreehouseFileInterface.SolidWorksIOHelper.SendStatusUpdate("");

            // Any exception from the export becomes the message, and the result is false.
            TreehouseFileInterface.SWDocumentExporter docExporter = new TreehouseFileInterface.SWDocumentExporter(Settings);
            try
            {
                ExportMessage = "";
                docExporter.ExportFileStructure(ea.root);
                e.Result = true;
            }
            catch (TreehouseFileInterface.DocumentFailedToOverwriteException f)
            {
                ExportMessage = f.Message;
                e.Result = false;
            }
            catch (TreehouseFileInterface.OldSolidworksVersionRunningException oe)
            {
                ExportMessage = oe.Message;
                e.Result = false;
            }
            catch (Exception ex)
            {
                ExportMessage = ex.Message;
                e.Result = false;
            }
        }

        /// <summary>
        /// Runs on the UI thread after the worker. The overwrite decisions are always reset. On
        /// success, the root is settled at its export path. The wait display is then hidden and any
        /// message shown.
        /// </summary>
        private void ExportThreadDone(object sender, RunWorkerCompletedEventArgs e)
        {
            DocumentNode rn = visualTree.Root.VisualNode.Node;
            // Reset whatever the outcome, so the next export classifies every node again.
            rn.ResetOverwriteAction();
            // The result counts as success only when it is the boolean true.
            if(e.Result is bool && (bool)e.Result)
            {

                rn.SolidifyNode(rn.SaveAsNewPath, false);
                rn.ResetSolidificationStatus();
            }


            HideWaitDisplay();
            // A user cancel during backup leaves an empty message, so nothing is shown.
            if (ExportMessage != "")
                MessageBox.Show(ExportMessage, this.FindResource("Treehouse").ToString() , MessageBoxButton.OK, MessageBoxImage.Error);
        }
        #endregion

        #region Commands (Save, New, Open...)

        /// <summary>
        /// An active zoom rectangle is ended before the document is replaced.
        /// </summary>
        private void NewCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (CapturingZoomArea)
                EndZoomToArea();
            StartNewDocument();
        }

        private void OpenCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            OpenStructure();
        }

        private void SaveCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            SaveStructure(false);
        }

        private void ExportCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            ExportStructure();
        }

        private void PrintCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            PrintTree();
        }
        #endregion
        /// <summary>
        /// Removes each selected tile from the tree and remembers it with the count Remove returns,
        /// for a later paste. The system clipboard is also cleared, and the selection is emptied.
        /// </summary>
        private void CutCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            clipboard.Clear();
            foreach (VisualTreeNode vt in SelectedVisualNodes)
            {
                // Removal happens during the loop, while each tile's count is recorded.
                long count = VisualTreeNode.Remove(vt);
                clipboard.Add(vt, count);
            }

            // Clears the system clipboard, then the selection.
            Clipboard.Clear();
            ClearAllSelections();
        }

        /// <summary>
        /// Remembers each selected tile with its selected instance count, leaving out drawings of
        /// existing documents. The system clipboard is cleared and the selection emptied.
        /// </summary>
        private void CopyCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            clipboard.Clear();
            foreach (VisualTreeNode vt in SelectedVisualNodes)
            {
                var count = vt.SelectedInstanceCount;
                var canCopy = true;
                // Drawings of existing documents are not copied.
                if (vt.IsDrawing && vt.Node.IsExistingDocument)
                {
                    canCopy = false;
                }
                if (canCopy)
                {
                    clipboard.Add(vt, count);
                }
            }

            Clipboard.Clear();
            ClearAllSelections();
        }

        /// <summary>
        /// Pastes every stored entry into every selected tile, so 2 destinations and 3 entries make
        /// 6 attempts. A failed add only skips that pair.
        /// </summary>
        private void PasteCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (VisualTreeNode dst in SelectedVisualNodes)
            {
                foreach (KeyValuePair<VisualTreeNode, long> kvp in clipboard)
                {
                    // Each pair is tried on its own, so one failed add does not stop the others.
                    try
                    {
                        VisualTreeNode.Add(dst, kvp.Key, kvp.Value);
                    }
                    catch (NodeAddException)
                    {
                    }
                }
            }
        }

        #region New/Save Structure

        public void EnableExcelExportButton(bool enable)
        {
            this.Toolbar.EnableExcelExportButton(enable);
        }

        /// <summary>
        /// Opens a folder in the system shell. It tries the last import folder, then Documents,
        /// then the Desktop, taking the first that exists.
        /// </summary>
        private void OpenFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Toolbar.zoomToArea.IsChecked == true)
            {
                EndZoomToArea();
            }

            // An empty or vanished import folder falls back to Documents.
            string startPath = ClientInterface.VisualTreeViewer.Settings.LastImportDirectory;
            if (startPath == "" || !Directory.Exists(startPath))
                startPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            if (!Directory.Exists(startPath))
                startPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // Starting a process with a folder path opens that folder in the shell.
            Process.Start(startPath);
        }
        #endregion

        #region Display Suppressed Docs

        /// <summary>
        /// Shows or hides suppressed documents. The first pass expands or collapses fully
        /// suppressed branches. Pending rendering is then flushed, so the second pass works on the
        /// updated tree. The view is refitted at the end.
        /// </summary>
        public void DisplaySuppressedDocuments(bool bShow)
        {
            if (visualTree.Root == null)
                return;

            // Expands or collapses the fully suppressed branches before their visibility is
            // changed.
            this.TravelTreeToCollapseExpandSuppressedTrees(this.visualTree.Root, bShow);
            // Invoking an empty delegate at Render priority runs the queued dispatcher work of
            // that priority or higher first, so the second pass sees the layout the first pass
            // caused.
            this.visualTree.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, ParentSubTree.EmptyDelegate);
            // Second pass: attach or detach and show or hide the tiles of suppressed components.
            this.TravelTreeToDisplaySuppressedDocs(this.visualTree.Root);

            FitView();
        }

        /// <summary>
        /// A component is fully suppressed when its suppressed count equals its instance count, for
        /// example 3 of 3; 2 of 3 counts as partial and stays. For a fully suppressed branch, the
        /// tile is shown and attached, or hidden and detached, and the branch is not walked
        /// further. Leaf groups apply the setting themselves unless their parent is collapsed.
        /// </summary>
        private void TravelTreeToDisplaySuppressedDocs(VisualSubTree curTree)
        {
            //if the current tree is a parent subtree it has children that we need to explore
            ParentSubTree pst = curTree as ParentSubTree;

            //leaf subtrees have children that we need to iterate and also don't have children so we don't check for their existence
            VisualLeafGroup lst = curTree as VisualLeafGroup;

            if (curTree == null)
                return;

            if (pst != null)
            {
                pst.VisualNode.NotifyUIComponents();

                // A null CorrespondingChildComponent never counts as suppressed, so such tiles are
                // walked into rather than hidden.
                if (pst.VisualNode.CorrespondingChildComponent != null && pst.VisualNode.CorrespondingChildComponent.SuppressedCount == pst.VisualNode.CorrespondingChildComponent.TotalInstanceCount)
                {
                    // Whether the branch is currently attached to its parent decides if attaching
                    // or detaching is needed, so a repeated call does not add it twice.
                    var inSubtree = pst.IsDescendantOf(pst.ParentTree);

                    // Tiles under a collapsed parent are not attached; only their visibility
                    // changes.
                    if (Settings.DisplaySuppressedDocs)
                    {
                        if (!inSubtree && !pst.ParentTree.Collapsed)
                        {
                            pst.ParentTree.AddVisualChildToTree(pst);
                        }
                        if (pst.VisualNode.Visibility == Visibility.Hidden)
                        {
                            pst.VisualNode.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Only branches that are attached, under an expanded parent, are detached.
                        if (inSubtree && !pst.ParentTree.Collapsed)
                        {
                            pst.ParentTree.RemoveVisualChildFromTree(pst);
                        }
                        pst.VisualNode.Visibility = Visibility.Hidden;
                    }

                    // While suppressed documents are shown, the parent's expand button always
                    // shows. Otherwise it shows only if some sibling still has an unsuppressed
                    // instance.
                    var expandVisible = true;
                    if (!Settings.DisplaySuppressedDocs)
                    {
                        expandVisible = this.ShowExpandButton(pst.ParentTree);
                    }
                    pst.ParentTree.ShowExpandButton(expandVisible);
                    pst.ParentTree.InvalidateBranch();
                }
                else
                {
                    //go deeper and start to hide nodes
                    foreach (ComponentTree ct in pst.SubTrees)
                    {
                        this.TravelTreeToDisplaySuppressedDocs(ct.tree);
                    }
                }
            }
            else if (lst != null)
            {
                // Under a collapsed parent the leaves are left alone, which keeps the user's
                // collapse.
                if (!lst.ParentTree.Collapsed)
                {
                    lst.DisplaySuppressedDocuments(Settings.DisplaySuppressedDocs);
                }
                var expandVisible = true;
                if (!Settings.DisplaySuppressedDocs)
                {
                    expandVisible = this.ShowExpandButton(lst.ParentTree);
                }
                lst.ParentTree.ShowExpandButton(expandVisible);                
            }
        }

        /// <summary>
        /// True when any direct child subtree or leaf has at least one unsuppressed instance, for
        /// example 1 of 2 suppressed. A null tree gives false.
        /// </summary>
        private bool ShowExpandButton(ParentSubTree tree)
        {
            var showButton = false;
            if (tree != null)
            {
                foreach (ComponentTree subtree in tree.SubTrees)
                {
                    if (subtree != null)
                    {
                        ParentSubTree pst = subtree.tree as ParentSubTree;
                        VisualLeafGroup lst = subtree.tree as VisualLeafGroup;
                        if (pst != null)
                        {
                            if (pst.VisualNode.CorrespondingChildComponent != null && pst.VisualNode.CorrespondingChildComponent.SuppressedCount < pst.VisualNode.CorrespondingChildComponent.TotalInstanceCount)
                            {
                                showButton = true;
                                break;
                            }
                        }
                        else if (lst != null)
                        {
                            foreach (VisualTreeNode node in lst.Leaves)
                            {
                                if (node.CorrespondingChildComponent != null && node.CorrespondingChildComponent.SuppressedCount < node.CorrespondingChildComponent.TotalInstanceCount)
                                {
                                    showButton = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return showButton;
        }

        /// <summary>
        /// First pass of DisplaySuppressedDocuments. A fully suppressed branch is expanded when
        /// showing and collapsed when hiding, and its layout is invalidated. Other branches are
        /// walked into. Leaf groups holding only suppressed documents are toggled the same way, as
        /// long as their parent is expanded.
        /// </summary>
        public void TravelTreeToCollapseExpandSuppressedTrees(VisualSubTree curTree, bool bDisplay)
        {
            //if the current tree is a parent subtree it has children that we need to explore
            ParentSubTree pst = curTree as ParentSubTree;

            //leaf subtrees have children that we need to iterate and also don't have children so we don't check for their existence
            VisualLeafGroup lst = curTree as VisualLeafGroup;

            if (curTree == null)
                return;

            if (pst != null)
            {
                // Once a branch is fully suppressed, its whole subtree is handled at once and not
                // walked further.
                if (pst.VisualNode.CorrespondingChildComponent != null && pst.VisualNode.CorrespondingChildComponent.SuppressedCount == pst.VisualNode.CorrespondingChildComponent.TotalInstanceCount)
                {
                    //hide everything
                    if (bDisplay)
                    {
                        pst.ExpandAll();
                    }
                    else
                    {
                        pst.CollapseAll();
                    }
                    pst.InvalidateBranch();
                }
                else
                {
                    //go deeper and start to hide nodes
                    foreach (ComponentTree ct in pst.SubTrees)
                    {
                        this.TravelTreeToCollapseExpandSuppressedTrees(ct.tree, bDisplay);
                    }
                }
            }

            else if (lst != null)
            {
                //and don't override user's expand setting
                if (!lst.ContainsNonSuppressedDocuments() && !lst.ParentTree.Collapsed)
                {
                    // Hiding also collapses the multi-instance display, and the group's expand
                    // button follows bDisplay.
                    if (bDisplay)
                    {
                        lst.ExpandAll();
                    }
                    else
                    {
                        lst.CollapseAll();
                        lst.HideMultiNode();
                    }
                    lst.ShowExpandButton(bDisplay);
                }
            }

        }
        #endregion

        #region Import
        /// <summary>
        /// Walks the imported tree recursively. A child whose name contains "_temp_" and is longer
        /// than 6 characters has its first 6 characters dropped, and is compared with the names of
        /// the current node's external references. On a match it takes that reference's imported
        /// file name. For example, "_temp_Bracket" matches a reference named "Bracket".
        /// </summary>
        private void UpdateNodeNames(DocumentNode rootNode)
        {
            foreach (DocumentNode dn in rootNode.ConfigurationChildren())
            {
                foreach (DocumentNode d in rootNode.ExternalReferences)
                {
                    // The prefix is found with Contains, but the first 6 characters are always the
                    // ones dropped.
                    if (dn.Name.Contains("_temp_"))
                    {
                        if (dn.Name.Length > 6)
                        {
                            // Substring(6) drops exactly the length of the "_temp_" prefix.
                            string name = dn.Name.Substring(6);
                            if (d.Name.Equals(name))
                            {
                                dn.ImportedFileName = d.ImportedFileName;
                            }
                        }
                    }
                }
                // The recursion checks each child's own children against that child's external
                // references.
                UpdateNodeNames(dn);
            }
        }
        #endregion

        #region Zoom To Area
        /// <summary>
        /// Leaves zoom-to-area mode. It unchecks the button, stops capturing, restores the tree's
        /// opacity and redraws to erase the rectangle.
        /// </summary>
        public void EndZoomToArea()
        {
            this.Toolbar.zoomToArea.IsChecked = false;
            capturingZoomArea = false;
            visualTree.Opacity = 1;
            InvalidateVisual();
        }
        #endregion


        #region Mouse Double Click
        /// <summary>
        /// A middle double-click ends any zoom rectangle, then fits the whole tree.
        /// </summary>
        private void MiddleMouseDoubleClick()
        {
            if (this.CapturingZoomArea)
                this.EndZoomToArea();

            this.FitView();
        }
        #endregion

        #region Popup Show/Hide methods
        /// <summary>
        /// Clicking the legend only hides it. A hidden legend is opened from elsewhere through
        /// ToggleLegendVisiblity.
        /// </summary>
        private void HelpLegend_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (legendVisible)
            {
                this.ToggleLegendVisiblity();
            }
        }

        /// <summary>
        /// The scope's AllowDrop from before an external drag, restored by StopDragAdorner.
        /// _weStartedDrag tells in-process drags from external ones.
        /// </summary>
        bool _previousDrop;
        bool _weStartedDrag;
        #endregion

        #region Wait Display Functions

        /// <summary>
        /// Wait message for exports, with the progress sub message visible.
        /// </summary>
        public void ShowExportingWaitDisplay()
        {
            ShowWaitDisplay(FindResource("Exporting Tree to SOLIDWORKS Documents").ToString(), true);
        }

        /// <summary>
        /// Hides the overlay and turns interaction back on. Every background open, import and
        /// export ends here.
        /// </summary>
        public void HideWaitDisplay()
        {
            waitDisplay.Visibility = Visibility.Hidden;
            this.InteractionDisabled = false;
        }

        public void ShowImportingWaitDisplay(string filename)
        {
            ShowWaitDisplay(string.Format(FindResource("Importing {0} into Treehouse").ToString(), filename), true);
        }

        /// <summary>
        /// Turns off interaction, sets the main message, clears any old sub message, and shows the
        /// overlay.
        /// </summary>
        public void ShowWaitDisplay(string waitMessage, bool subMessageVisible)
        {
            this.InteractionDisabled = true;
            waitDisplay.WaitMessage = waitMessage;
            waitDisplay.SubMessage = "";
            if (subMessageVisible)
                waitDisplay.SubMessageVisibility = Visibility.Visible;
            else
                waitDisplay.SubMessageVisibility = Visibility.Collapsed;

            waitDisplay.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Target of the I/O status delegate registered in the constructor, and also of
        /// SendStatusUpdate during export.
        /// </summary>
        public void UpdateWaitDisplayWithSubMessage(string message)
        {
            waitDisplay.SubMessage = message;
        }
        #endregion End Wait Display Functions

        #region Expander
        /// <summary>
        /// Checking the box collapses the tile's expander panel. The panel is found either as the
        /// content of a ScrollViewer that is the first child of the box's grid, or by a fixed
        /// child-index path from the grid's parent.
        /// </summary>
        public void ShowHideExpander_Checked(object sender, RoutedEventArgs e)
        {
            //The Lisbon project's xaml is different than the fixed folder xaml, this is a fix
            //which is hackish but will work 
            //the same effect would have been accomplished if the xaml tempaltes where the same
            try
            {
                // Only a check box inside a tile's template has a VisualTreeNode as its templated
                // parent, and any other sender is ignored.
                VisualTreeNode vn = (sender as CheckBox).TemplatedParent as VisualTreeNode;
                if (vn == null)
                   return;

               // First layout: a ScrollViewer is the first child of the check box's grid.
               ScrollViewer rootScroller = ((sender as CheckBox).Parent as Grid).Children[0] as ScrollViewer;
                if (rootScroller != null)
                {
                    StackPanel expanderPanel = rootScroller.Content as StackPanel;
                    if (expanderPanel != null)
                    {
                        vn.Expanderpanel = expanderPanel;
                        // Checked means collapsed, and the tile records the panel it controls.
                        vn.Expanded = false;
                    }
                }
                else
                {
                    // Second layout: a fixed child-index path from the grid's parent. Any cast or
                    // index failure lands in the catch and is only traced.
                    ScrollViewer fixedScroller = (((((sender as CheckBox).Parent as Grid).Parent as Panel).Children[4] as Panel).Children[2] as Panel).Children[0] as ScrollViewer;
                    if (fixedScroller != null)
                    {
                        StackPanel expanderPanel = fixedScroller.Content as StackPanel;
                        if (expanderPanel != null)
                        {
                            vn.Expanderpanel = expanderPanel;
                            vn.Expanded = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
            }

        }

        /// <summary>
        /// Unchecking expands the panel, found the same two ways as in the Checked handler, and
        /// resets the tile's width.
        /// </summary>
        public void ShowHideExpander_Unchecked(object sender, RoutedEventArgs e)
        {
            //The Lisbon project's xaml is different than the fixed folder xaml, this is a fix
            //which is hackish but will work 
            //the same effect would have been accomplished if the xaml tempaltes where the same
            try
            {
                VisualTreeNode vn = (sender as CheckBox).TemplatedParent as VisualTreeNode;
                if (vn == null)
                    return;

                ScrollViewer rootScrollvewer = ((sender as CheckBox).Parent as Grid).Children[0] as ScrollViewer;
                if (rootScrollvewer != null)
                {
                    StackPanel expanderPanel = rootScrollvewer.Content as StackPanel;
                    if (expanderPanel != null)
                    {
                        vn.Expanderpanel = expanderPanel;
                        vn.Expanded = true;
                        // A width of NaN returns the tile to automatic sizing, so it can grow to
                        // fit the expanded panel.
                        vn.Width = Double.NaN;
                    }
                }
                else
                {
                    ScrollViewer fixedScrollvewer = (((((sender as CheckBox).Parent as Grid).Parent as Panel).Children[4] as Panel).Children[2] as Panel).Children[0] as ScrollViewer;
                    if (fixedScrollvewer != null)
                    {
                        StackPanel expanderPanel = fixedScrollvewer.Content as StackPanel;
                        if (expanderPanel != null)
                        {
                            vn.Expanderpanel = expanderPanel;
                            vn.Expanded = true;
                            vn.Width = Double.NaN;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message);
            }
        }
        #endregion
    }
}
