/*
 * Runs a ProcessDialog on its own background STA thread with its own dispatcher loop and drives it
 * from other threads. Most public calls queue their change on the dialog's dispatcher and return
 * at once. Initialize must come first, because it starts the thread and waits until the dialog
 * exists. The wrapper counts steps against a total to set the bar percentage and the step label,
 * and keeps a cancellation source that the dialog's cancel button and close requests trigger.
 * Dispose and Complete shut the dispatcher down, after which Show and Hide throw
 * ObjectDisposedException.
 */
using SW.Common.Helpers;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Forms;

namespace SW.Common.Forms
{
    public class ProcessDialogWrapper : System.Windows.Forms.IWin32Window, IDisposable
    {
        /// <summary>
        /// Holds only the most recently queued operation, so OnCancel can abort at most that one,
        /// and only if it has not yet run.
        /// </summary>
        private DispatcherOperation _lastOperation;
        private ProcessDialog _dialog;
        private CancellationTokenSource _cancellationSource = new CancellationTokenSource();
        /// <summary>
        /// Auto-reset signal that the worker thread sets once the dialog exists, so Initialize
        /// returns only when _dialog can be used.
        /// </summary>
        private EventWaitHandle _eventStart = new EventWaitHandle(false, EventResetMode.AutoReset);
        public CancellationToken Cancellation
        {
            get { return _cancellationSource.Token; }
        }
        public IntPtr Hwnd
        {
            // Reads the handle synchronously on the dialog thread. Any exception, such as one from
            // a call before Initialize while _dialog is still null, yields IntPtr.Zero.
            get
            {
                var result = new IntPtr();
                try
                {
                    Func<Window, IntPtr> workerFunc = (window) => new WindowInteropHelper(window).Handle;
                    result = (IntPtr) _dialog.Dispatcher.Invoke(workerFunc, _dialog);
                }
                catch (Exception)
                {
                }
                return result;
            }
        }

        private Thread _worker;
        private bool _inited;
        private bool _disposed;
        private int _currentStep;
        private int _maxStep;
        private int _inStepProgress;
        private int _inStepMaxProgress;
        private string _inStepContext = "";
        private long _etaTime;

        public ProcessDialogWrapper()
        {
            // The thread body creates the dialog, wires its cancel and close delegates to this
            // wrapper, signals _eventStart and then stays in Dispatcher.Run until the dispatcher
            // shuts down.
            _worker = new Thread(obj =>
            {
                _dialog = new ProcessDialog()
                {
                    ClosingDelegate = OnClosing,
                    CancellationDelegate = OnCancel
                };
                ResourceHelper.LoadResources(_dialog.Resources);
                _eventStart.Set();
                Dispatcher.Run();
            });
            // WPF windows need an STA thread, and a background thread does not keep the process
            // alive.
            _worker.SetApartmentState(ApartmentState.STA);
            _worker.IsBackground = true;
        }
        public Window ProgressWindow
        {
            get
            {
                return _dialog;
            }
        }

        private void OnCancel(object obj)
        {
            _lastOperation?.Abort();
            _cancellationSource.Cancel();
        }

        public CancellationToken Initialize(int maxStep = 0, string titleKey="", string iconPath = "")
        {
            // The lock and the _inited flag start the thread only once. Later calls go straight to
            // Reset, so the title and icon are set only by the first call.
            lock (this)
            {
                if (!_inited)
                {
                    _worker.Start();
                    _eventStart.WaitOne();
                    _inited = true;
                    SetTitleKey(titleKey);
                    LoadIcon(iconPath);
                }
                return Reset(maxStep);
            }
        }

        private void LoadIcon(string iconPath)
        {
            if (string.IsNullOrWhiteSpace(iconPath))
                return;
            Action action = () => _dialog.Icon = new BitmapImage(new Uri(iconPath));
            _lastOperation = _dialog.Dispatcher.BeginInvoke(action);
        }

        private void SetTitleKey(string key)
        {
            if (!string.IsNullOrWhiteSpace(key))
            {
                Action action = () => _dialog.Title = _dialog.Resources[key]?.ToString();
                _lastOperation = _dialog.Dispatcher.BeginInvoke(action);
            }
        }

        public void SetText(string text)
        {
            Action action = () =>
            {
                _dialog.txtMain.Text = text;
                BringToFront();
            };
            _lastOperation = _dialog.Dispatcher.BeginInvoke(action);
        }
        public void BringToFront()
        {
            // Turning Topmost on and off again lifts the window above the others without keeping
            // it on top. This method touches the window directly, so it is called from actions
            // that already run on the dialog thread.
            _dialog.Activate();
            _dialog.Topmost = true;
            _dialog.Topmost = false;
            _dialog.Focus();
        }
        public void SetInStepText(string text)
        {
            Action action = () =>
            {
                _dialog.txtInStepProgress.Text = text;
                BringToFront();
            };
            _lastOperation = _dialog.Dispatcher.BeginInvoke(action);
        }
        public void InitInStepProgress(int inStepMaxProgress, string inStepContextKey)
        {
            _inStepMaxProgress = inStepMaxProgress;
            _inStepContext = inStepContextKey;
        }
        public int InStepProgress
        {
            get
            {
                return _inStepProgress;
            }
            set
            {
                _inStepProgress = value;
                // The value -1 clears the line. Otherwise, with context "Copy", value 2 and
                // maximum 5, the text is "Copy Processing item 2 of 5"; with a maximum of 0 or
                // less, the "of" part is left out.
                if (InStepProgress == -1)
                {
                    SetInStepText("");
                    return;
                }
                if (_inStepMaxProgress > 0)
                {
                    SetInStepText($"{_inStepContext} Processing item {_inStepProgress} of {_inStepMaxProgress}");
                }
                else
                {
                    SetInStepText($"{_inStepContext} Processing item {_inStepProgress}");
                }
            }
        }
        public long EtaTime
        {
            get
            {
                return _etaTime;
            }
            set
            {
                _etaTime = value;
            }
        }

        /// <summary>
        /// Set progress + 1
        /// </summary>
        /// <param name="text"></param>
        public void PerformStep(string text)
        {
            // The bar is set before the count goes up, so it shows the steps already finished.
            // With a total of 4, the first call shows 0% and step 1, and the second shows 25% and
            // step 2.
            SetCurrentValue();
            _currentStep++;
            SetText(text, _currentStep);
        }

        public void PerformStepFromResource(bool isCancelEnabled = true)
        {
            // The key is built from the count before it goes up, so the first call reads "Step0"
            // while the label shows step 1.
            PerformStepFromResource($"Step{_currentStep}", isCancelEnabled);
        }

        public void PerformStepFromResource(string resourceKey, bool isCancelEnabled = true)
        {
            SetCurrentValue();
            // While the cancel button is disabled, ProcessDialog also refuses close requests.
            Action action = () => _dialog.btnCancel.IsEnabled = isCancelEnabled;
            _lastOperation = _dialog.Dispatcher.BeginInvoke(action);
            _currentStep++;
            string text = _dialog.Resources[resourceKey]?.ToString() ?? string.Empty;
            SetText(text, _currentStep);
        }

        public void SetStepFromResource(int step)
        {
            object text = _dialog.Resources[$"Step{step}"] ?? string.Empty;
            SetText(text.ToString(), step);
        }

        public void SetText(string text, int step = 0)
        {
            // "StepOf" is used when a total is set and is formatted with the step as {0} and the
            // total as {1}; with no total, "Step" is used. A step of 0 or less shows the text
            // alone.
            object stepFormat = _dialog.Resources[_maxStep > 0 ? "StepOf" : "Step"] ?? string.Empty;
            Action action = () =>
            {
                if (step > 0)
                {
                    _dialog.txtMain.Text = text + Environment.NewLine + string.Format(stepFormat.ToString(), step, _maxStep);
                }
                else
                {
                    _dialog.txtMain.Text = text;
                }
                BringToFront();
            };
            _lastOperation = _dialog.Dispatcher.BeginInvoke(action);
        }
        public void SetValue(int value)
        {
            Action action = () => _dialog.prgMain.Value = value;
            _lastOperation = _dialog.Dispatcher.BeginInvoke(action);
        }
        public CancellationToken Reset(int maxStep = 0)
        {
            _maxStep = maxStep;
            _cancellationSource = new CancellationTokenSource();
            SetValue(0);
            SetText(string.Empty);
            return _cancellationSource.Token;
        }
        public void Hide()
        {
            if (_disposed)
                throw new ObjectDisposedException("Object already disposed");
            Action action = () => _dialog.Hide();
            _lastOperation = _dialog.Dispatcher.BeginInvoke(action);
        }
        public void Show()
        {
            if (_disposed)
                throw new ObjectDisposedException("Object already disposed");
            Action action = () => _dialog.Show();
            _lastOperation = _dialog.Dispatcher.BeginInvoke(action);
        }
        public void Complete()
        {
            SetValue(100);
            Dispose(true);
        }
        ~ProcessDialogWrapper()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (disposing)
                {
                    // Runs once. It queues a close of a visible window and then shuts down the
                    // dispatcher, which ends Dispatcher.Run on the worker thread.
                    if (!_disposed)
                    {
                        if (!_dialog.Dispatcher.HasShutdownStarted)
                        {
                            if (_dialog.IsVisible)
                            {
                                Action action = () => _dialog.Close();
                                _lastOperation = _dialog.Dispatcher.BeginInvoke(action);
                            }
                            _dialog.Dispatcher.InvokeShutdown();
                        }
                        _disposed = true;
                    }
                }
                else
                {
                    // On the finalizer path, only a live worker thread is aborted and the fields
                    // are cleared; the dialog itself is not touched.
                    if (_worker != null && _worker.IsAlive)
                        _worker.Abort();
                    _worker = null;
                    _cancellationSource = null;
                    _eventStart = null;
                }
            }
        }
        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Each close request from the window is refused and treated as a cancellation, after
            // ProcessDialog has already hidden the window.
            e.Cancel = true;
            OnCancel(sender);
        }
        private void SetCurrentValue()
        {
            // With no total the bar is left as it is, which also avoids dividing by zero. The
            // percentage uses integer division, so step 3 of 8 gives 300 / 8 = 37.
            if (_maxStep != 0)
            {
                SetValue(_currentStep * 100 / _maxStep);
            }
        }

        #region IWin32Window Members

        /// <summary>
        /// Lets the wrapper be passed wherever Windows Forms expects an IWin32Window, for example
        /// as the owner of a dialog.
        /// </summary>
        public IntPtr Handle => Hwnd;
        #endregion
    }
}
