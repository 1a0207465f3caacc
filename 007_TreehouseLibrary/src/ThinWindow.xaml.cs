/*
 * Hosts a visual tree viewer in a window and shares a CppInterface with it. The constructors link
 * the two, then run the viewer's pre-initialization. Once the native handle exists,
 * post-initialization runs and hides the template panel and navigator. A composition-change
 * message handler turns DWM glass on or off, restoring the saved backgrounds when composition is
 * off. Closing the window also closes the viewer's windows.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace TreehouseLibrary {
	/// <summary>
	/// Interaction logic for ThinWindow.xaml
	/// </summary>
	public partial class ThinWindow : Window {

        /// <summary>
        /// Windows sends this message when desktop composition is turned on or off.
        /// </summary>
        private const int WM_DWMCOMPOSITIONCHANGED = 0x031E;

        #region NESTED TYPES

        /// <summary>
        /// The field order must match the native MARGINS layout that DwmExtendFrameIntoClientArea
        /// reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MARGINS
        {
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;
        }

        #endregion

        #region IMPORTS

        /// <summary>
        /// With PreserveSig false, a failing HRESULT is thrown as an exception instead of being
        /// returned.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea", PreserveSig = false)]
        private static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);

        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();

        #endregion

        #region FIELDS

        /// <summary>
        /// These are captured on the first glass setup. A null originalBackgroundBrush means
        /// nothing has been saved yet.
        /// </summary>
        private Brush originalBackgroundBrush;
        private Brush originalOutsideBorderBrush;
        private Color originalBackgroundColor;

        #endregion

        public CppInterface ClientInterface {
            get;
            set;
        }

        public VisualTreeViewer TreeViewer {
            get { return this.visualTreeViewer; }
        }

		/// <summary>
		/// Takes the interface from the viewer before the viewer's pre-initialization runs.
		/// </summary>
		public ThinWindow() {
			this.InitializeComponent();
            this.ClientInterface = this.visualTreeViewer.ClientInterface;
            this.visualTreeViewer.InitializeTreehouseWindowPre();
        }

        /// <summary>
        /// Links window, viewer and interface to each other before the viewer's pre-initialization.
        /// </summary>
        public ThinWindow(CppInterface cppInterface) {
            this.InitializeComponent();
            this.ClientInterface = cppInterface;
            this.ClientInterface.VisualTreeViewer = this.visualTreeViewer;
            this.visualTreeViewer.ClientInterface = cppInterface;
            this.visualTreeViewer.InitializeTreehouseWindowPre();
        }

        /// <summary>
        /// Runs once the native window handle exists.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            this.InitializeTreehouseWindowPost();
        }

        public void InitializeTreehouseWindowPost() {
            this.visualTreeViewer.InitializeTreehouseWindowPost();
            this.ClientInterface.ShowTemplatePanel = false;
            this.ClientInterface.ShowNavigator = false;
            this.Loaded += new System.Windows.RoutedEventHandler(this.WinLoaded);
        }

        private void WinLoaded(object sender, RoutedEventArgs e) {
        }

        #region COMPOSITION

        /// <summary>
        /// The signature matches an HwndSource hook. The result is always zero, and handled is set
        /// only for the composition message.
        /// </summary>
        public IntPtr CompositionMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            if (msg == WM_DWMCOMPOSITIONCHANGED)
            {
                this.SetupGlass();
                handled = true;
            }
            return IntPtr.Zero;
        }

        private void SetupGlass()
        {
            // DWM composition needs major OS version 6 or later.
            if (Environment.OSVersion.Version.Major < 6)
                return;

            WindowInteropHelper wih = new WindowInteropHelper(this);
            IntPtr handle = wih.Handle;
            // There is no handle until the window's source is initialized.
            if (handle == IntPtr.Zero)
                return;

            if (DwmIsCompositionEnabled())
            {
                // Margins of -1 extend the frame across the whole client area.
                var margins = new MARGINS()
                {
                    cxLeftWidth = -1,
                    cxRightWidth = -1,
                    cyTopHeight = -1,
                    cyBottomHeight = -1
                };
                // Saving only once keeps later calls from recording the transparent values as
                // originals.
                if (originalBackgroundBrush == null)
                {
                    originalBackgroundBrush = this.Background;
                    originalOutsideBorderBrush = this.outsideDockPanel.Background;
                    originalBackgroundColor = System.Windows.Interop.HwndSource.FromHwnd(handle).CompositionTarget.BackgroundColor;
                }
                // Both backgrounds and the render target's color must be transparent for the glass
                // to show through.
                this.Background = Brushes.Transparent;
                this.outsideDockPanel.Background = Brushes.Transparent;
                System.Windows.Interop.HwndSource.FromHwnd(handle).CompositionTarget.BackgroundColor = Colors.Transparent;
                DwmExtendFrameIntoClientArea(handle, ref margins);
            }
            else
            {
                // Restores only if glass was set up earlier.
                if (originalBackgroundBrush != null)
                {
                    this.Background = originalBackgroundBrush;
                    this.outsideDockPanel.Background = originalOutsideBorderBrush;
                    System.Windows.Interop.HwndSource.FromHwnd(handle).CompositionTarget.BackgroundColor = originalBackgroundColor;
                }
            }
        }

        #endregion

        private void visualTreeViewer_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The viewer's windows are closed after the Closing handlers have run.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            this.visualTreeViewer.CloseAllWindows();
        }

    }
}
