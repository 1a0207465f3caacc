/*
 * Hosts a WPF toolbar whose button row comes from a toolbar configuration, which at construction
 * is built from the custom settings when they hold one. The XAML buttons are saved by name so that
 * BuildCustomToolbar can clear the panel and add back only the configured ones, plus any Custom
 * buttons. Setting ParentWindow picks up the client interface and loads settings, and through
 * ShowButtons this rebuilds the row with the client's view settings. Most click handlers end any
 * zoom-area capture and then forward to the parent window. Print preview renders the tree to a
 * temporary image, renames it to a .png and draws it as the single page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Image = System.Windows.Controls.Image;



namespace TreehouseLibrary
{
  /// <summary>
  /// Interaction logic for Toolbar.xaml
  /// </summary>
  public partial class Toolbar : System.Windows.Controls.UserControl 
  {
    /// <summary>
    /// Registered without metadata, so the bool property defaults to false; only the CLR wrapper
    /// below reads or writes it.
    /// </summary>
    public static readonly DependencyProperty OptimizeForTouchProperty 
      = DependencyProperty.Register("OptimizeForTouch", typeof(bool), typeof(Toolbar));

    /// <summary>
    /// The window that the handlers forward to; most handlers return early while it is null.
    /// </summary>
    private VisualTreeViewer parentWindow;
    /// <summary>
    /// Created on the first gears click and reused for every later one.
    /// </summary>
    private OptionsControl optionsDialog;
    /// <summary>
    /// Starts true, so a toolbar built before any settings load shows its buttons.
    /// </summary>
    private bool _showButtons = true;
    /// <summary>
    /// Every Button and ToggleButton from the XAML panel, keyed by Name. BuildCustomToolbar uses
    /// these to clear the panel and add back only the configured buttons, in configured order.
    /// </summary>
    private Dictionary<string, ButtonBase> _originalButtons;
    /// <summary>
    /// Path of the .png preview image that PrintDocument_PrintPage draws; PrintPreview_Click sets
    /// it.
    /// </summary>
    private string docName;

    [System.ComponentModel.Description("OptimizeForTouch")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
    public bool OptimizeForTouch
    {
      get { return (bool)GetValue(OptimizeForTouchProperty); }
      set { SetValue(OptimizeForTouchProperty, value); }
    }
   
    public CppInterface ClientInterface { get; set; }

    /// <summary>
    /// Order matters: the field and ClientInterface are set before loadSettings, which reads
    /// parentWindow.Settings and, through ShowButtons, may rebuild the toolbar with the new client.
    /// Assigning null clears ClientInterface and loads nothing.
    /// </summary>
    public VisualTreeViewer ParentWindow
    {
      get => parentWindow;
      set
      {
        parentWindow = value;
        ClientInterface = parentWindow?.ClientInterface;
        loadSettings();
      }
    }

    /// <summary>
    /// The value is also written into the parent's settings. Only true rebuilds the toolbar; false
    /// is stored and reaches the panel's visibility and zero height at the next BuildCustomToolbar.
    /// </summary>
    public bool ShowButtons
    {
      get => _showButtons;
      set
      {
        _showButtons = value;

        if (parentWindow?.Settings is not null)
        {
          parentWindow.Settings.ShowToolBarButtons = _showButtons;
        }

        if (_showButtons)
        {
          BuildCustomToolbar();
        }
      }
    }

    /// <summary>
    /// Number of child documents under the tree's root configuration; a value of 0 disables
    /// grouping and drawers. Throws if ClientInterface is null.
    /// </summary>
    private int RootNodeChildCount => ClientInterface.VisualTreeViewer.VisualTree.RootConfiguration.ChildDocuments.Count;

    public ToolbarConfiguration ToolbarConfiguration { get; set; }

    /// <summary>
    /// Toolbar Constructor 
    /// </summary>
    public Toolbar()
    {
      InitializeComponent();
      Trace.WriteLine("Initializing toolbar", "Treehouse toolbar");
      // First, try to build the custom toolbar CallbackConfiguration if it exists in the configuration
      try
      {
        // A copy of the custom settings' configuration is made, with each button's name, friendly
        // name and enabled flag.
        if (ToolbarConfiguration is null)
        {
          // If it wasn't passed in from the client, try to build a CustomSettings and see if it's specified there
          var customSettings = CustomSettingsUtils.BuildCustomSettings();
          if (customSettings.ToolbarConfiguration is not null) 
          {
            ToolbarConfiguration = new ToolbarConfiguration()
            {
              Enabled = customSettings.ToolbarConfiguration.Enabled,
              ToolbarButtons = new List<ToolbarButton>()
           };
            foreach(var button in customSettings.ToolbarConfiguration.ToolbarButtons)
            {
              var tbb = new ToolbarButton() { 
                Name = button.Name, 
                FriendlyName = button.FriendlyName, 
                Enabled = button.Enabled, 
              };
              // Only Custom buttons get an icon. new Uri needs an absolute path here; a relative
              // one throws, the catch below logs it, and the buttons after it are left out of the
              // list.
              if (button.Name == "Custom" && !string.IsNullOrWhiteSpace(button.IconImagePath))
                tbb.IconImage = new BitmapImage(new Uri(button.IconImagePath)) { CacheOption = BitmapCacheOption.OnLoad };
              ToolbarConfiguration.ToolbarButtons.Add(tbb);
            }
          }
        }
      }
      catch (Exception e)
      {
        Trace.Write(e.Message);
      }

      // Next, add all the original buttons so we can reuse them in the custom button layout
      try
      {
        // Add throws on a repeated Name; the catch then leaves the dictionary partly filled and
        // skips the build.
        _originalButtons = new Dictionary<string, ButtonBase>();
        foreach (UIElement control in ToolbarStackPanel.Children)
        {
          if (control is Button button)
          {
            _originalButtons.Add(button.Name, button);
          }
          if (control is ToggleButton togbutton)
          {
            _originalButtons.Add(togbutton.Name, togbutton);
          }
        }
        if (ToolbarConfiguration is not null)
        {
          Trace.WriteLine($"Configuring toolbar. {ToolbarConfiguration.ToolbarButtons.Count} buttons in configuration.", "Treehouse toolbar");
          // ClientInterface is still null at this point, so the build lays out the buttons and
          // then stops in its catch at the settings sync. Setting ParentWindow runs the build
          // again through loadSettings when ShowToolBarButtons is true.
          BuildCustomToolbar();
        }
      }
      catch (Exception e)
      {
        Trace.Write(e.Message);
      }

    }

    /// <summary>
    /// Custom toolbar button callback that gets called any time a custom toolbar 
    /// button is clicked and is constructed in the BuildCustomToolbar method below. 
    /// A MsgBox doesn't have to be displayed but the function can be whatever is needed.
    /// </summary>
    private void ToolbarButtonCb(string nodeFriendlyName)
    {
      // Default callback attached to Custom buttons that have none; it receives the button's
      // FriendlyName.
      MessageBox.Show("Custom toolbar button " + nodeFriendlyName + " clicked.");

    }

    /// <summary>
    /// Build a 'custom' toolbar based on the values in the CustomSettings file.
    /// If one of the 'standard' buttons is specified, its visibility is turned on/off.
    /// If a 'custom' button is specified, a new button is created with the given name and icon
    /// </summary>
    private void BuildCustomToolbar()
    {
      // Without a configuration, the XAML layout is left untouched.
      if (ToolbarConfiguration?.ToolbarButtons == null)
      {
        return;
      }
      try
      {
        //// Clear out all the buttons so the user can see the ones they chose to add
        ToolbarStackPanel.Children.Clear();

        //// Add back the buttons the user selected
        foreach (var item in ToolbarConfiguration.ToolbarButtons)
        {
          // Listed standard buttons are re-added in list order, and a disabled one stays visible
          // at half opacity. Names that match neither a standard button nor Custom are skipped.
          // Listing the same name twice would add one element to the panel twice, which WPF
          // rejects with an exception caught below.
          if (_originalButtons.ContainsKey(item.Name))
          {
            _originalButtons[item.Name].IsEnabled = item.Enabled;
            _originalButtons[item.Name].Opacity = item.Enabled ? 1 : .5;
            ToolbarStackPanel.Children.Add(_originalButtons[item.Name]);
          }
          else if (item.Name == "Custom")
          {
            Trace.WriteLine($"Configuring toolbar. Adding Custom button.", "Treehouse toolbar");
            // The new button borrows the fitAll button's style, so fitAll must be among the
            // originals; otherwise the lookup throws and the rest of the build is skipped.
            var button = new Button()
            {
              Name = item.Name,
              ToolTip = item.FriendlyName,
              Style = _originalButtons["fitAll"].Style,
              Height = 30,
              Width = 30,
              VerticalAlignment = System.Windows.VerticalAlignment.Center,
              Margin = new System.Windows.Thickness(8, 0, 8, 0),
            };
            if (item.IconImage is not null)
            {
              button.Content = new Image()
              {
                Source = item.IconImage
              };
            }
            button.Click += new RoutedEventHandler(ToolBarbutton_Click);
            // A Custom entry without a callback gets ToolbarButtonCb. The entry keeps that
            // callback across later builds, so it is attached only once.
            if (item.Callback is null)
            {
               item.Callback += ToolbarButtonCb;
            }

            if (ClientInterface is not null)
            {
              // ClientInterface holds a single callback: the host's when it set one, else the first
              // Custom button's. ToolBarbutton_Click passes the tooltip, which is the
              // FriendlyName, to tell them apart.
              ClientInterface.ToolbarButtonCb ??= item.Callback;
            }
           
            ToolbarStackPanel.Children.Add(button);
          }
        }
        // Hidden keeps the panel's slot, and the height of 0 collapses it; 36 is the height when
        // shown.
        Visibility visibility = _showButtons ? Visibility.Visible : Visibility.Hidden;
        ToolbarStackPanel.Visibility = visibility;
        ToolbarStackPanel.Height = _showButtons ? 36 : 0;

        // Without a client or settings, the three view menu items default to checked.
        DisplayImagesMenuItem.IsChecked = ClientInterface?.VisualTreeViewer?.Settings?.ShowFileImages ?? true;

        DisplayFileExtensionsMenuItem.IsChecked = ClientInterface?.VisualTreeViewer?.Settings?.DisplayFileExtensions ?? true;
        DisplayFileTypeIconMenuItem.IsChecked = ClientInterface?.VisualTreeViewer?.Settings?.ShowFileIcons ?? true;
        
        UseGroupingToggleButton.IsChecked = ClientInterface.VisualTreeViewer.Settings.UseLeafGroups;

        UseDrawersToggleButton.IsChecked = ClientInterface.VisualTreeViewer.Settings.UseDrawingDrawers;

        // Drawers need a non-Tiny node style and a root with children. The dictionary entry is
        // this same toggle, so the last term reads the IsEnabled it already has, such as the
        // configured flag set above. Example: a Landscape tree whose root has 2 child documents,
        // with an enabled drawers entry, leaves the toggle enabled at opacity 1; with 0 children
        // both toggles drop to 0.5.
        UseDrawersToggleButton.IsEnabled =
          ClientInterface.NodeConfiguration != NodeConfiguration.Tiny && RootNodeChildCount > 0 && _originalButtons[UseDrawersToggleButton.Name].IsEnabled;
        UseGroupingToggleButton.IsEnabled = RootNodeChildCount > 0 && _originalButtons[UseGroupingToggleButton.Name].IsEnabled;

        UseDrawersToggleButton.Opacity = UseDrawersToggleButton.IsEnabled ? 1 : .5;
        UseGroupingToggleButton.Opacity = UseGroupingToggleButton.IsEnabled ? 1 : .5;

      }
      catch (Exception e)
      {
        Trace.Write(e.Message);
      }
    }

    /// <summary>
    /// User-defined toolbar button click handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ToolBarbutton_Click(object sender, RoutedEventArgs e)
    {
      // Only Button senders are handled. The single client callback runs for every Custom button;
      // when none is set, the click is only traced.
      if (!(sender is Button button))
      {
        return;
      }

      Trace.WriteLine($"Calling custom toolbar button callback from {button.ToolTip}");
      if (ClientInterface?.ToolbarButtonCb is not null)
      {
        ClientInterface.ToolbarButtonCb?.Invoke(button.ToolTip.ToString());
        Trace.WriteLine($"Custom toolbar button callback from {button.ToolTip} called");
      }
      else
      {
        Trace.WriteLine($"Custom toolbar button callback from {button.ToolTip} is null");
      }
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
      return base.ArrangeOverride(arrangeBounds);
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {

      base.OnRenderSizeChanged(sizeInfo);

      Vector v = VisualOffset;
      // Shifts the control left by the fractional part of its offset so it lands on a whole pixel.
      // An X offset of 12.4 gives a translation of -0.4, so drawing starts at 12.0. Y is left as
      // is.
      RenderTransform = new TranslateTransform(-(v.X - Math.Floor(v.X)), 0);

    }

    /// <summary>
    /// Syncs the stay-zoomed toggle and button visibility from the parent's settings. The
    /// ShowButtons assignment writes the same value back and rebuilds when it is true.
    /// </summary>
    private void loadSettings()
    {
      if (parentWindow is null)
      {
        return;
      }
      stayZoomed.IsChecked = parentWindow.Settings.KeepNewNodesOnScreen;
      ShowButtons = parentWindow.Settings.ShowToolBarButtons;
    }

    /// <summary>
    /// Like most handlers below, ends an active zoom-area capture before forwarding to the parent
    /// window, here to fit the whole tree in view.
    /// </summary>
    private void fitAll_Click(object sender, RoutedEventArgs e)
    {

      if (parentWindow is null)
      {
        return;
      }
      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }
      ParentWindow.FitView();
    }

    /// <summary>
    /// Only ends a capture in progress; it forwards nothing else.
    /// </summary>
    private void zoomToArea_Click(object sender, RoutedEventArgs e)
    {

      if (parentWindow is null)
      {
        return;
      }
      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }

    }
    private void export_Click(object sender, RoutedEventArgs e)
    {

      if (parentWindow is null)
      {
        return;
      }
      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }
      parentWindow.ExportStructure();
    }

    private void save_Click(object sender, RoutedEventArgs e)
    {
      if (parentWindow is null)
      {
        return;
      }
      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }

      // Ctrl-click to force save as
      bool saveAs = (Keyboard.Modifiers & ModifierKeys.Control) != 0;

      // If the file is read-only, automatically use saveAs
      string fn = parentWindow.OpenFile;
      // Ctrl held, a read-only file or a file that no longer exists all route to save-as.
      if (!string.IsNullOrEmpty(fn) && (!File.Exists(fn) || (File.GetAttributes(fn) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
      {
        saveAs = true;
      }

      // An empty OpenFile skips the file checks, so only the Ctrl state decides.
      // SaveStructure(true) is the path saveAs_Click always takes.
      parentWindow.SaveStructure(saveAs);
    }
    private void saveAs_Click(object sender, RoutedEventArgs e)
    {

      if (parentWindow is null)
      {
        return;
      }

      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }

      parentWindow.SaveStructure(true);
    }
    private void New_Click(object sender, RoutedEventArgs e)
    {
      if (parentWindow is null)
      {
        return;
      }
      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }
      parentWindow.StartNewDocument();
    }
    private void open_Click(object sender, RoutedEventArgs e)
    {

      if (parentWindow is null)
      {
        return;
      }
      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }
      parentWindow.OpenStructure();
    }
    private void stayZoomed_Click(object sender, RoutedEventArgs e)
    {

      if (parentWindow is null)
      {
        return;
      }
      // The setting takes the state the toggle has after the click.
      var button = sender as ToggleButton;


      if (button != null) parentWindow.Settings.KeepNewNodesOnScreen = button.IsChecked.Value;
      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }
    }
     private void gears_Click(object sender, RoutedEventArgs e)
       {

         // The dialog is built once with the parent window and kept for reuse.
         if (optionsDialog is null)
         {
           optionsDialog = new OptionsControl()
           {
             ParentWindow = ParentWindow
           };
         }

         // The configuration control is asked to hide before the dialog opens. ShowDialog blocks
         // until the dialog closes, so the toolbar is disabled for exactly that span.
         ParentWindow.ConfigurationControl.RequestHideControl();

         optionsDialog.OpenDialog();
         this.IsEnabled = false;
         optionsDialog.ShowDialog();
         this.IsEnabled = true;

        }


        private void showQuickHelp_Click(object sender, RoutedEventArgs e)
    {

      if (parentWindow is null)
      {
        return;
      }
      var button = sender as ToggleButton;


      if (button != null) parentWindow.Settings.ShowQuickHelp = button.IsChecked.Value;
      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }
    }

    private void help_Click(object sender, RoutedEventArgs e)
    {

      if (ParentWindow is null)
      {
        return;
      }
      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }

      // Process.Start opens the help file path with its associated program. Any failure shows a
      // message built from the resource found under that key, followed by the path.
      string helpFile = VisualTreeViewer.TreehouseHelpFile();

      try
      {
        Process.Start(helpFile);
      }
      catch
      {
        MessageBox.Show(System.Windows.Application.Current.FindResource("Error opening file.").ToString() + "\n" + helpFile);
      }


    }

    private void print_Click(object sender, RoutedEventArgs e)
    {

      if (parentWindow is null)
      {
        return;
      }
      if (ParentWindow != null && ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }

      parentWindow.PrintTree();
      // Marking the event handled stops it routing on to elements above the toolbar.
      e.Handled = true;
    }
    /// <summary>
    ///  print context menu
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Print_ContextMenu(object sender, RoutedEventArgs e)
    {
      // Opens the print menu in code from the button click.
      LeftContextMenu.Visibility = Visibility.Visible;
      LeftContextMenu.IsOpen = true;

    }
    //this is for context button display
    private void PrintDisplay_Click(object sender, EventArgs e)
    {

      if (parentWindow is null)
      {
        return;
      }

      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }
      // Passes false to PrintDisplayTree; print_Click calls PrintTree instead.
      parentWindow.PrintDisplayTree(false);

    }
    /// <summary>
    /// print preview button on context menu
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PrintPreview_Click(object sender, EventArgs e)
    {
      System.Drawing.Bitmap tempImage;
      CustomPrintPreviewDialog printPreviewDialog = new CustomPrintPreviewDialog();
      PrintDocument printDoc = new PrintDocument();

      if (parentWindow is not null)
      {
        if (ParentWindow.CapturingZoomArea)
        {
          ParentWindow.EndZoomToArea();
        }

        if (ParentWindow.visualTree.Root == null)
        {
          return;
        }

        // The default page's printable width and height, in hundredths of an inch, are packed into
        // a Point and passed to PrintPreviewTree.
        System.Windows.Point tempPoint = new System.Windows.Point(printDoc.DefaultPageSettings.PrintableArea.Width, printDoc.DefaultPageSettings.PrintableArea.Height);
        parentWindow.PrintPreviewTree(tempPoint);
      }

      // The preview image is written by PrintPreviewTree under PrintHelper's temp name and renamed
      // to a .png here, so PrintDocument_PrintPage reads docName rather than the temp name. The
      // previous preview's .png is deleted first. File.Move throws if the source is missing, for
      // example when parentWindow is null or Root is null and nothing was rendered.
      docName = PrintHelper.tempPrintPreviewBMPfile;
      docName = Path.ChangeExtension(docName, ".png");
      File.Delete(docName);
      File.Move(PrintHelper.tempPrintPreviewBMPfile, docName);

      // The handler draws docName, so the rename above must finish before the preview asks for a
      // page.
      printDoc.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPage);

      //// Optimize your print preview icons a bit
      var toolStrip = printPreviewDialog.Controls[1] as System.Windows.Forms.ToolStrip;
      if (toolStrip is not null)
      {
        var toolStripItemCollection = toolStrip.Items;
        if (toolStripItemCollection is not null)
        {
          toolStripItemCollection[0].Image = LoadDrawingImage("Images/print.png");
          toolStripItemCollection[1].Image = LoadDrawingImage("Images/zoominout_20.png");
          toolStripItemCollection[2].Visible = false;
          toolStripItemCollection[3].Visible = false;
          toolStripItemCollection[4].Visible = false;
          toolStripItemCollection[5].Visible = false;
          toolStripItemCollection[6].Visible = false;
          toolStripItemCollection[7].Visible = false;
          toolStripItemCollection[10].Visible = false;
          toolStripItemCollection[11].Visible = false;
        }
      }

      tempImage = (System.Drawing.Bitmap)LoadDrawingImage("treehouse.ico");
      // The .ico resource is loaded as a Bitmap and turned into the window icon through a native
      // icon handle. A null image leaves the default icon in place.
      if (tempImage is not null) printPreviewDialog.Icon = System.Drawing.Icon.FromHandle(tempImage.GetHicon());
      printPreviewDialog.Document = printDoc;

      // The dialog is modal, and the preview pulls its page from PrintDocument_PrintPage.
      printPreviewDialog.ShowDialog();
    }


    /// <summary>
    /// Loads an image from the library's resources.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
   
    private System.Drawing.Image LoadDrawingImage(string path)
    {
     

      Uri uri = new Uri("pack://application:,,,/" + "TreehouseLibrary" + ";Component/" + path, UriKind.RelativeOrAbsolute);
      System.Windows.Resources.StreamResourceInfo info = System.Windows.Application.GetResourceStream(uri);
      if (info is not null)
      {
        return System.Drawing.Image.FromStream(info.Stream);
      }
      return null;
    }

    /// <summary>
    /// Draws the print preview image on the page.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="eventArgs"></param>
    private void PrintDocument_PrintPage(object sender, PrintPageEventArgs eventArgs)
    {
      // The image is loaded from disk each time a page is printed or previewed, and released
      // after drawing so the next preview can replace the file. Only one page is ever produced,
      // drawn at a 10,10 offset in page units.
      System.Drawing.Image pImage = System.Drawing.Image.FromFile(docName, true);
      System.Drawing.Point printLocation = new System.Drawing.Point();

      printLocation.X = 10;
      printLocation.Y = 10;
      eventArgs.Graphics.DrawImage(pImage, printLocation);
      pImage.Dispose();


      eventArgs.HasMorePages = false;
    }

    private void exportToExcel_Click(object sender, RoutedEventArgs e)
    {

      if (ParentWindow is null)
      {
        return;
      }

      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }

      parentWindow.ExportStructureToExcel();
    }

    private void ExportToMultipleFolders_Click(object sender, RoutedEventArgs e)
    {

      if (parentWindow is null) return;
      if (ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }

      if (ParentWindow.visualTree.Root == null)
      {
        return;
      }
      // A host DisplayList callback replaces the built-in dialog. Otherwise the dialog runs
      // modally, with the parent window disabled until it closes.
      if (ClientInterface?.DisplayList is not null)
      {
        ClientInterface.DisplayList?.Invoke();
      }
      else
      {
        var exportDialog = new ExportToMultipleFolders(ParentWindow);
        ParentWindow.IsEnabled = false;
        exportDialog.ShowDialog();
        ParentWindow.IsEnabled = true;
      }
    }
    protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
    {
      // The preview mouse-up event tunnels before a button's Click, which fires on release by
      // default, so any capture ends before the handlers run.
      if (ParentWindow != null && ParentWindow.CapturingZoomArea)
      {
        ParentWindow.EndZoomToArea();
      }
    }
    public void EnableExcelExportButton(bool bEnable)
    {
      // Opacity follows the enabled state, 1 or 0.5, matching the toolbar's other dimmed buttons.
      exportToExcel.IsEnabled = bEnable;
      if (bEnable)
        exportToExcel.Opacity = 1;
      else
        exportToExcel.Opacity = 0.5;
    }

    private void UseGroupingToggleButton_Click(object sender, RoutedEventArgs e)
    {

      // Each toggle below writes its setting from the toggle's new state and then has the parent
      // rebuild the tree visual; parentWindow must be set.
      parentWindow.Settings.UseLeafGroups = (sender as ToggleButton).IsChecked.Value;
      parentWindow.ResetTreeVisual();
    }

    private void UseDrawersToggleButton_Click(object sender, RoutedEventArgs e)
    {

      parentWindow.Settings.UseDrawingDrawers = (sender as ToggleButton).IsChecked.Value;
      parentWindow.ResetTreeVisual();
    }

    private void ShowNodeButtonsButton_Click(object sender, RoutedEventArgs e)
    {

      parentWindow.Settings.EnableTopNodeButtons = (sender as ToggleButton).IsChecked.Value;
      parentWindow.ResetTreeVisual();
    }

    private void ShowFileImagesToggleButton_Click(object sender, RoutedEventArgs e)
    {

      parentWindow.Settings.ShowFileImages = (sender as ToggleButton).IsChecked.Value;
      parentWindow.ResetTreeVisual();
    }

    private void ShowFileIconsToggleButton_Click(object sender, RoutedEventArgs e)
    {

      parentWindow.Settings.ShowFileIcons = (sender as ToggleButton).IsChecked.Value;
      parentWindow.ResetTreeVisual();
    }

    private void nodeStyle_ContextMenu(object sender, RoutedEventArgs e)
    {
      nodeStyleLeftContextMenu.Visibility = Visibility.Visible;
      nodeStyleLeftContextMenu.IsOpen = true;

      // Only the current style's item is highlighted here; the three style handlers clear the
      // other two.
      var highlight = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);

      switch (ClientInterface.NodeConfiguration)
      {
        case NodeConfiguration.Landscape:
          LandscapeNodeMenuItem.Background = highlight;
          break;
        case NodeConfiguration.Portrait:
          TallNodeMenuItem.Background = highlight;
          break;
        case NodeConfiguration.Tiny:
          TinyNodeMenuItem.Background = highlight;
          break;
      }

    }

    private void viewOptions_ContextMenu(object sender, RoutedEventArgs e)
    {
      viewOptionsContextMenu.Visibility = Visibility.Visible;
      viewOptionsContextMenu.IsOpen = true;

    }

    private void wideNode_Click(object sender, RoutedEventArgs e)
    {

      var highlight = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);

      var noHighlight = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
      LandscapeNodeMenuItem.Background = highlight;
      TallNodeMenuItem.Background = noHighlight;
      TinyNodeMenuItem.Background = noHighlight;

      // Each style change also copies the images menu state into the viewer settings before
      // refreshing.
      ClientInterface.VisualTreeViewer.Settings.ShowFileImages = DisplayImagesMenuItem.IsChecked;

      // The drawers toggle is re-enabled only if the configuration lists it. The name match
      // ignores case here, unlike the dictionary lookup.
      var button = ToolbarConfiguration?.ToolbarButtons?.Find(tb => tb.Name.Equals(UseDrawersToggleButton.Name, StringComparison.CurrentCultureIgnoreCase));

      // Example: after Tiny has disabled drawers, choosing Landscape, with drawers listed and
      // enabled and a root with 3 child documents, enables the toggle again at opacity 1. With no
      // configuration, the toggle keeps its state.
      if (button != null)
      {
        UseDrawersToggleButton.IsEnabled = RootNodeChildCount > 0 && button.Enabled;
        UseDrawersToggleButton.Opacity = UseDrawersToggleButton.IsEnabled ? 1 : .5;
      }

      // The style is set before RefreshTree, so the refresh draws with it.
      ClientInterface.NodeConfiguration = NodeConfiguration.Landscape;

      ClientInterface.RefreshTree();
    }
    private void tallNode_Click(object sender, RoutedEventArgs e)
    {

      {
        var highlight = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);

        var noHighlight = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
        LandscapeNodeMenuItem.Background = noHighlight;
        TallNodeMenuItem.Background = highlight;
        TinyNodeMenuItem.Background = noHighlight;

        ClientInterface.VisualTreeViewer.Settings.ShowFileImages = DisplayImagesMenuItem.IsChecked;

        var button = ToolbarConfiguration?.ToolbarButtons?.Find(tb => tb.Name.Equals(UseDrawersToggleButton.Name, StringComparison.CurrentCultureIgnoreCase));
        if (button != null)
        {
          UseDrawersToggleButton.IsEnabled = RootNodeChildCount > 0 && button.Enabled;
          UseDrawersToggleButton.Opacity = UseDrawersToggleButton.IsEnabled ? 1 : .5;
        }

        ClientInterface.NodeConfiguration = NodeConfiguration.Portrait;

        ClientInterface.RefreshTree();
      }
    }

    private void TinyNodeMenuItem_Click(object sender, RoutedEventArgs e)
    {
      var highlight = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);

      var noHighlight = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
      LandscapeNodeMenuItem.Background = noHighlight;
      TallNodeMenuItem.Background = noHighlight;
      TinyNodeMenuItem.Background = highlight;

      ClientInterface.VisualTreeViewer.Settings.ShowFileImages = DisplayImagesMenuItem.IsChecked;

      ClientInterface.NodeConfiguration = NodeConfiguration.Tiny;
      // Tiny also turns off the top node buttons and always disables drawers, matching the Tiny
      // exclusion in BuildCustomToolbar.
      ClientInterface.EnableTopNodeButtons = false;
      UseDrawersToggleButton.IsEnabled = false;
      UseDrawersToggleButton.Opacity = .5;
      ClientInterface.RefreshTree();

    }
    private void nodeStyle_Click(object sender, RoutedEventArgs e)
    {
    }

    private void DisplayImagesMenuItem_Click(object sender, RoutedEventArgs e)
    {
      ClientInterface.VisualTreeViewer.Settings.ShowFileImages = DisplayImagesMenuItem.IsChecked;

      ClientInterface.RefreshTree();
    }

    private void DisplayFileTypeIconMenuItem_Click(object sender, RoutedEventArgs e)
    {
      ClientInterface.VisualTreeViewer.Settings.ShowFileIcons = DisplayFileTypeIconMenuItem.IsChecked;

      ClientInterface.RefreshTree();
    }

    private void DisplayFileExtensionsMenuItem_Click(object sender, RoutedEventArgs e)
    {
      var customSettings = CustomSettingsUtils.BuildCustomSettings();
      // The chained assignment gives the viewer setting and the newly built custom settings object
      // the same checked value.
      customSettings.DisplayFileNameExtension = ClientInterface.VisualTreeViewer.Settings.DisplayFileExtensions = DisplayFileExtensionsMenuItem.IsChecked;

      ClientInterface.RefreshTree();
    }



    private void viewOptions_Click(object sender, RoutedEventArgs e)
    {
    }

    private void BlackModeToggleButton_Click(object sender, RoutedEventArgs e)
    {
      // Flips the current mode and redraws the tree.
      ClientInterface.BlackMode = !ClientInterface.BlackMode;
      ClientInterface.RefreshTree();
    }
  }
}
