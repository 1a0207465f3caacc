/*
 * Relays status messages to one registered delegate on one registered dispatcher. SendStatusUpdate
 * queues the message and returns at once. Until SetDispatcherAndDelegateForIOUpdates stores a
 * delegate, SendStatusUpdate does nothing.
 */
using System.Windows.Threading;
using TreehouseModel;

namespace TreehouseFileInterface
{
    public class SolidWorksIOHelper
    {
        public delegate void DocumentIOStatusUpdateDelegateType(string statusUpdate);
        internal static DocumentIOStatusUpdateDelegateType DelegateForStatusUpdates;
        internal static Dispatcher DispatcherForStatusUpdates;
        public static void SendStatusUpdate(string msg)
        {
            if (DelegateForStatusUpdates != null)
            {
                DispatcherForStatusUpdates.BeginInvoke(DispatcherPriority.Normal, DelegateForStatusUpdates, msg);
            }
        }

        public static void SetDispatcherAndDelegateForIOUpdates(Dispatcher dispatcher, DocumentIOStatusUpdateDelegateType statusDelegate)
        {
            DelegateForStatusUpdates = statusDelegate;
            DispatcherForStatusUpdates = dispatcher;
        }
    }
}
