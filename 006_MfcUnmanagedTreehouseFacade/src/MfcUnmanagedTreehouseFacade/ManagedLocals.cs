/*
 * Holds managed state for one owner window: the native bridge, the callback handlers and the WPF
 * hosting window. It also keeps a static registry that maps an integer owner-window key to one
 * such instance. Callers register an instance with AddManagedLocals, fetch or create one with
 * GetManagedLocals, and drop entries with RemoveManagedLocals. The registry is created by the
 * first constructor call, so an instance must exist before the static methods can reach it.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using System.Collections.Concurrent;

using TreehouseLibrary;
using TreehouseModel;

namespace MfcUnmanagedTreehouseFacade
{
    internal class ManagedLocals: IDisposable
    {
        public CppInterface CppBridge;
        public CallbackHandlers callbackHandlers;

        public HwndSource gHwndSource;
        public Window wpfWindow;
        public bool drawing = false;

        static ConcurrentDictionary<int, ManagedLocals> _managedLocals;

        public ManagedLocals()
        {
            if (null == _managedLocals)
            {
                _managedLocals = new ConcurrentDictionary<int, ManagedLocals>();
            }
        }

        /// <summary>
        /// Disposes the bridge when one is set. Only the local copy is cleared, so the CppBridge
        /// field keeps its reference.
        /// </summary>
        private void Cleanup()
        {
            //GC managed resources
            CppInterface intface = CppBridge;
            if (intface != null)
            {
                 intface.Dispose();
                intface = null;
            }
            GC.KeepAlive(this);
         }

        public static void AddManagedLocals(int ownerWindow, ManagedLocals locals)
        {
            // A duplicate key is ignored: the first registration wins, and the later instance is
            // not stored.
            if (!_managedLocals.Keys.Contains(ownerWindow))
            {
                _managedLocals.TryAdd(ownerWindow, locals);
            }
        }

       public static void RemoveManagedLocals(int ownerWindow)
        {
            ManagedLocals value = null;

            if (_managedLocals.Keys.Contains(ownerWindow))
            {
                // The removed instance is not disposed here.
                _managedLocals.TryRemove(ownerWindow, out value);
            }
        }

        /// <summary>
        /// Get-or-create: a missing key gets a new instance that is registered and returned. Any
        /// exception, such as the registry not yet existing, is swallowed and the method returns
        /// null.
        /// </summary>
        public static ManagedLocals GetManagedLocals(int ownerWindow)
        {
            ManagedLocals value = null;

            try
            {
                if (_managedLocals.Keys.Contains(ownerWindow))
                {
                    return _managedLocals[ownerWindow];
                }
                else
                {
                    value = new ManagedLocals();

                    _managedLocals.TryAdd(ownerWindow, value);

                    return value;
                }
            }
            catch (Exception) { }

            return null;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Cleanup();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
