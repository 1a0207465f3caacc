using System;

namespace SW.Common.Context
{
    /// <summary>
    /// Execute runs Pre, Body and Post in that order. Only Body routes exceptions to OnException,
    /// so a failure in Pre or Post propagates to the caller.
    /// </summary>
    public abstract class ApplicationContext : IDisposable
    {
        public ApplicationContext()
        {
            Context = new ContextItem();
        }
        public ContextItem Context;
        /// <summary>
        /// Standard exception handler. It's silently catch all exceptions and it's prevent any attempt to show
        /// error messages to the user. You can overriden this method to make more managed approach to exception
        /// handling
        /// </summary>
        /// <param name="exception"></param>
        public virtual void OnException(Exception exception)
        {
        }
        /// <summary>
        /// Standard cancell handler.
        /// Do nothing. It just an abstract handler that can be overriden in derived classes.
        /// </summary>
        public virtual void OnCancel()
        {
        }
        /// <summary>
        /// A maxStep of 0 makes the progress text use the "Step" format, which has no total.
        /// </summary>
        public virtual ContextItem Pre(int maxStep = 0, string title = "")
        {
            Context.ProgressInit(maxStep, title);
            return Context
                .CleanupOldLogs()
                .Debug("Application start");
        }

        /// <summary>
        /// With the default OnException, any exception from BodyInternal is dropped and Post still
        /// runs.
        /// </summary>
        public ContextItem Body()
        {
            try
            {
                BodyInternal();
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
            return Context;
        }
        public virtual void BodyInternal()
        {
        }

        /// <summary>
        /// Post disposes the context. A later Dispose call reaches the wrapper again, and the
        /// wrapper ignores a repeated dispose.
        /// </summary>
        public virtual void Post()
        {
            Context
                .Debug("Application exit")
                .Dispose();
        }

        public void Dispose()
        {
            Context.Dispose();
        }

        public virtual void Execute()
        {
            Pre();
            Body();
            Post();
        }
    }
}
