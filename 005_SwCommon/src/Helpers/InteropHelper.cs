/*
 * Checks whether a COM class is usable by its CLSID, first by looking up its key under
 * HKEY_CLASSES_ROOT, then by creating an instance. Each Try method returns whether the check
 * itself ran and reports the outcome through an out flag and a message. IsComObjectValid chains
 * the two checks.
 */
using System;
using Microsoft.Win32;

namespace SW.Common.Helpers
{
    public static class InteropHelper
    {
        public static bool TryCheckRegistered( string clsid
                                             , out bool isRegistered
                                             , out string message
                                             , RegistryView? registryView=null )
        {
            bool res = false;
            isRegistered = false;
            message = string.Empty;
            try
            {
                Guid guid = Guid.Parse(clsid);

                RegistryView regView;
                // The "B" format writes the GUID in braces, which is the form used for CLSID key
                // names.
                string regKey = @"CLSID\" + guid.ToString("B");
                // Without an explicit view, the lookup matches the process bitness, so a 32-bit
                // process reads the 32-bit registry view.
                if (registryView.HasValue)
                    regView = registryView.Value;
                else
                    regView = Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32;

                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, regView))
                {
                    isRegistered = (null != localKey.OpenSubKey(regKey));
                }
                if (!isRegistered)
                    message = "Registry key for COM object isn't found.";
                res = true;
            }
            catch (Exception exc)
            {
                // A malformed clsid ends up here through Guid.Parse, and the method returns false.
                message = exc.Message;
            }
            return res;
        }

        /// <summary>
        /// Trying to create object for CLSID, this operation require deployed com server
        /// </summary>
        public static bool TryCreateInstance( string clsid
                                            , out bool isCreated
                                            , out string message )
        {
            bool res = false;
            isCreated = false;
            message = string.Empty;
            try
            {
                var obj = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(clsid)));
                isCreated = (null != obj);
                res = true;
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                // A COMException means the class could not be created, but the check still counts
                // as completed: the method returns true with isCreated false.
                message = exc.Message;
                res = true;
            }
            catch (Exception exc)
            {
                message = exc.Message;
            }
            return res;
        }

        public static bool IsComObjectValid( string clsid
                                           , out string message
                                           , RegistryView? registryView= null )
        {
            message = string.Empty;
            // The chain short-circuits, so creation is tried only when the key exists. message
            // ends up with the text of the last step that ran; for an unregistered class, that is
            // the missing-key message.
            return TryCheckRegistered(clsid, out bool isRegistered, out message, registryView)
                && isRegistered
                && TryCreateInstance(clsid, out bool isCreated, out message)
                && isCreated;
        }
    }
}
