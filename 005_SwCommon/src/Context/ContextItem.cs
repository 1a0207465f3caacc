/*
 * Bundles a logger and a progress-dialog wrapper behind one object whose methods each return the
 * same instance, so callers can chain progress and log calls. ProgressInit must run before the
 * other progress calls, because it starts the wrapper's dialog thread. ProgressPerformStep and
 * ProgressShow build a new wrapper when the old one throws ObjectDisposedException, as it does
 * after ProgressComplete. Dispose releases only the progress wrapper.
 */
using SW.Common.Forms;
using SW.Common.Interfaces;
using SW.Common.Logger;
using System;
using System.Diagnostics;

namespace SW.Common.Context
{
    public class ContextItem : IDisposable
    {
        private ILog _logger;
        private ProcessDialogWrapper _progress;
        /// <summary>
        /// Asks the wrapper for the dialog window handle; the wrapper gives a zero pointer when the
        /// handle cannot be read.
        /// </summary>
        public IntPtr ProgressHwnd { get { return _progress.Hwnd; } }
        /// <summary>
        /// Step total from the last ProgressInit, kept so that a rebuilt wrapper gets the same
        /// total.
        /// </summary>
        private int _maxStep;
        public ContextItem()
        {
            _logger = LogManager.GetLogger();
            _progress = new ProcessDialogWrapper();
        }
        public ContextItem ProgressInit(int maxstep, string title)
        {
            _maxStep = maxstep;
            _progress.Initialize(maxstep, title);
            return this;
        }
        public ContextItem ProgressPerformStep(bool isCancellationEnabled = true)
        {
            try
            {
                _progress.PerformStepFromResource(isCancellationEnabled);
            }
            catch (ObjectDisposedException)
            {
                // The replacement wrapper starts its step count at zero and gets no title, so
                // after a rebuild the step label and the "Step" resource key begin again at the
                // first step.
                _progress = new ProcessDialogWrapper();
                _progress.Initialize(_maxStep);
                _progress.PerformStepFromResource(isCancellationEnabled);
            }
            return this;
        }

        public ContextItem ProgressShow()
        {
            try
            {
                _progress.Show();
            }
            catch (ObjectDisposedException)
            {
                // Same rebuild as in ProgressPerformStep; the wrapper's Show throws this once the
                // wrapper has been disposed.
                _progress = new ProcessDialogWrapper();
                _progress.Initialize(_maxStep);
                _progress.Show();
            }
            return this;
        }
        public ContextItem ProgressHide()
        {
            // There is no rebuild here, so calling this after ProgressComplete lets the wrapper's
            // ObjectDisposedException reach the caller.
            _progress.Hide();
            return this;
        }
        public ContextItem ProgressComplete()
        {
            _progress.Complete();
            return this;
        }
        public ContextItem IfCancellationRequested(Action action)
        {
            // Checks the wrapper's current cancellation source, which each ProgressInit replaces,
            // so a cancel made before that call is no longer seen. A null action is skipped.
            if (_progress.Cancellation.IsCancellationRequested && action != null)
            {
                action();
            }
            return this;
        }
        public ContextItem Debug(string message)
        {
            _logger.Debug(message);
            return this;
        }
        public ContextItem DebugFormat(string message, params object[] args)
        {
            _logger.DebugFormat(message, args);
            return this;
        }
        public ContextItem Error(string message)
        {
            _logger.Error(message);
            return this;
        }
        public ContextItem ErrorFormat(string message, params object[] args)
        {
            _logger.ErrorFormat(message, args);
            return this;
        }
        public ContextItem Fatal(string message)
        {
            _logger.Fatal(message);
            return this;
        }
        public ContextItem FatalFormat(string message, params object[] args)
        {
            _logger.FatalFormat(message, args);
            return this;
        }
        public ContextItem Info(string message)
        {
            _logger.Info(message);
            return this;
        }
        public ContextItem InfoFormat(string message, params object[] args)
        {
            _logger.InfoFormat(message, args);
            return this;
        }
        public ContextItem ToLog(TraceEventType eventType, string message)
        {
            _logger.ToLog(eventType, message);
            return this;
        }
        public ContextItem Warn(string message)
        {
            _logger.Warn(message);
            return this;
        }
        public ContextItem WarnFormat(string message, params object[] args)
        {
            _logger.WarnFormat(message, args);
            return this;
        }
        public ContextItem CleanupOldLogs()
        {
            LogManager.CleanupOldLogs();
            return this;
        }
        public void Dispose()
        {
            _progress.Dispose();
        }
    }
}
