using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;
using System.Resources;
using System.Windows;

namespace TreehouseFileInterface
{
    /// <summary>
    /// Wrapper for solidworks executable path
    /// </summary>
    public class SolidWorksPath
    {
        /// <summary>
        /// Only one major version is tried; entries are probed in array order and the first one
        /// that yields a path wins.
        /// </summary>
        private static string[] SW_MAJOR_VERSIONS = { "27" };
        private static string solidWorksExePath = "";

        /// <summary>
        /// The solidworks executable path which would be overriden with the previously found path.
        /// </summary>
        public static string SolidWorksExecutablePath
        {
            get
            {
                // An empty cached value is not treated as found, so a failed lookup repeats the
                // registry search on every read.
                if (solidWorksExePath != "") return solidWorksExePath;
                string exePath = "";
                foreach (string version in SW_MAJOR_VERSIONS)
                {
                    // GetPathWithVersion also writes solidWorksExePath itself, so the cache can be
                    // set before this loop finishes.
                    exePath = GetPathWithVersion(version);
                    if (exePath != "") break;
                }
                solidWorksExePath = exePath;
                return solidWorksExePath;
            }
        }

        /// <summary>
        /// The location of the installation of SOLIDWORKS
        /// </summary>
        public static string SolidWorksHome
        {
            get
            {
                // Empty when no executable was found; Path.GetDirectoryName is only reached with a
                // non-empty path.
                if (SolidWorksExecutablePath == "") return "";

                return Path.GetDirectoryName(SolidWorksExecutablePath);
            }
        }

        /// <summary>
        /// A list of the template folders the user can save documents to, ordered by descending priority
        /// </summary>
        public static List<string> SWTemplatesFolders
        {
            get
            {
                List<string> folders = new List<string>();
                RegistryKey rootKey = Registry.CurrentUser.OpenSubKey(@"Software\SolidWorks");
                string foundRegistryKey = "";

                if (rootKey == null) return folders;

                foreach (string subKeyName in rootKey.GetSubKeyNames())
                {
                    // Only per-release keys such as "SOLIDWORKS <year>" are considered; the prefix
                    // match ignores case.
                    if (subKeyName.StartsWith("SOLIDWORKS ", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Ordinal-by-culture string comparison picks the greatest name, so with
                        // equal-length year suffixes the newest release wins.
                        if (foundRegistryKey == "" || subKeyName.CompareTo(foundRegistryKey) > 0)
                            foundRegistryKey = subKeyName;
                    }
                }
                if (foundRegistryKey == "") return folders;

                rootKey = rootKey.OpenSubKey(foundRegistryKey);
                bool extReferencesFound = false;
                foreach (string subKeyName in rootKey.GetSubKeyNames())
                {
                    if (subKeyName == "ExtReferences")
                    {
                        extReferencesFound = true;
                        break;
                    }
                }
                // A release key without ExtReferences yields an empty list instead of a null
                // dereference on the next OpenSubKey.
                if (!extReferencesFound) return folders;

                rootKey = rootKey.OpenSubKey("ExtReferences");
                string foldersString = (string)rootKey.GetValue("Document Template Folders", "");

                if (foldersString == "") return folders;

                // The registry value is one semicolon-separated string; its order is kept as the
                // priority order of the result.
                foreach (string folder in foldersString.Split(';'))
                {
                    // Filter out the Macro folder
                    if (!folder.StartsWith("<"))
                    {
                        // Empty segments from a trailing or doubled semicolon are not filtered and
                        // are added as empty strings.
                        folders.Add(folder);
                    }
                }
                return folders;
            }
        }

        /// <summary>
        /// The highest priority SOLIDWORKS templates folder that the user can save documents to
        /// </summary>
        public static string SWTemplatesFolder
        {
            get
            {
                List<string> templatesFolders = SWTemplatesFolders;

                // Empty string stands for "no folder", matching the convention used by the other
                // path properties.
                if (templatesFolders.Count > 0)
                    return templatesFolders[0];
                return "";
            }
        }

        /// <summary>
        /// Allows the user to see the default templates that they can use in Solidworks and also Treehouse, if available
        /// </summary>
        public static List<string> DefaultTemplates
        {
            get
            {
                var defaultTemplates = new List<string>();

                // Each read of SWTemplatesFolder walks the registry again; both reads here can see
                // different values if the registry changes.
                if (SWTemplatesFolder == "") return defaultTemplates;

                string[] files = Directory.GetFiles(SWTemplatesFolder);

                for (int i = 0; i < files.Length; i++)
                {
                    // Lowercased so the drawing template check below is case-insensitive; the
                    // added path keeps its original casing.
                    string filenameWithoutExtension = Path.GetFileNameWithoutExtension(files[i].ToLower());
                    switch (Path.GetExtension(files[i]).ToLower())
                    {
                        // Part templates
                        case ".prtdot":
                            defaultTemplates.Add(files[i]);
                            break;
                        // Assembly templates
                        case ".asmdot":
                            defaultTemplates.Add(files[i]);
                            break;
                        // Drawing templates
                        case ".drwdot":
                            // Only the drawing template named exactly "drawing" is offered, while
                            // every part and assembly template is.
                            if ("drawing" == filenameWithoutExtension)
                                defaultTemplates.Add(files[i]);
                            break;
                    }
                }
                return defaultTemplates;
            }
        }

        /// <summary>
        /// Determine if the file is a Solidworks assembly or part.  This will also 
        /// return false for templates.
        /// </summary>
        /// <param name="filename">The filename to check</param>
        /// <returns>True if the filename reflects a SOLIDWORKS asm/prt</returns>
        public static bool IsFileSolidworksPartOrAssembly( string filename )
        {
            // ToLowerInvariant keeps the comparison independent of the current culture; a name
            // without extension gives an empty string and false.
            string lowercaseExtension = Path.GetExtension(filename).ToLowerInvariant();

            // Template extensions such as .prtdot and .asmdot do not match, which is why templates
            // return false.
            if( lowercaseExtension == ".prt" || 
                lowercaseExtension == ".sldprt" ||
                lowercaseExtension == ".asm" || 
                lowercaseExtension == ".sldasm" )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determine if the file is a Solidworks assembly.  This will also 
        /// return false for templates.
        /// </summary>
        /// <param name="filename">The filename to check</param>
        /// <returns>True if the filename reflects a SOLIDWORKS asm</returns>
        public static bool IsFileSolidworksAssembly( string filename )
        {
            string lowercaseExtension = Path.GetExtension(filename).ToLowerInvariant();

            if( lowercaseExtension == ".asm" || 
                lowercaseExtension == ".sldasm" )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determine if the file is a Solidworks part.  This will also 
        /// return false for templates.
        /// </summary>
        /// <param name="filename">The filename to check</param>
        /// <returns>True if the filename reflects a SOLIDWORKS prt</returns>
        public static bool IsFileSolidworksPart( string filename )
        {
            string lowercaseExtension = Path.GetExtension(filename).ToLowerInvariant();

            if( lowercaseExtension == ".prt" || 
                lowercaseExtension == ".sldprt" )
            {
                return true;
            }

            return false;
        }

        #region DllImports

        /// <remarks>
        /// These values are used with the Registry API methods to specify access rights 
        /// to a registry key. Documentation: http://msdn.microsoft.com/en-us/library/ms724878.aspx
        /// </remarks>
        public const Int32 STANDARD_RIGHTS_REQUIRED = 0x000F0000;
        public const Int32 READ_CONTROL = 0x00020000;
        public const Int32 SYNCHRONIZE = 0x00100000;
        public const Int32 STANDARD_RIGHTS_READ = READ_CONTROL;
        public const Int32 STANDARD_RIGHTS_WRITE = READ_CONTROL;
        public const Int32 STANDARD_RIGHTS_EXECUTE = READ_CONTROL;
        public const Int32 STANDARD_RIGHTS_ALL = 0x001F0000;


        public const Int32 KEY_QUERY_VALUE = 0x0001;
        public const Int32 KEY_SET_VALUE = 0x0002;
        public const Int32 KEY_CREATE_SUB_KEY = 0x0004;
        public const Int32 KEY_ENUMERATE_SUB_KEYS = 0x0008;
        public const Int32 KEY_NOTIFY = 0x0010;
        public const Int32 KEY_CREATE_LINK = 0x0020;
        public const Int32 KEY_WOW64_32KEY = 0x0200;
        public const Int32 KEY_WOW64_64KEY = 0x0100;

        /// <summary>
        /// Combines the standard rights with every KEY_ flag except the WOW64 view selectors, which
        /// choose a registry view rather than grant access.
        /// </summary>
        public const Int32 KEY_ALL_ACCESS =
            STANDARD_RIGHTS_ALL     |
            KEY_QUERY_VALUE         |
            KEY_SET_VALUE           |
            KEY_CREATE_SUB_KEY      |
            KEY_ENUMERATE_SUB_KEYS  |
            KEY_NOTIFY              |
            KEY_CREATE_LINK;

        [DllImport( "advapi32.dll", CharSet = CharSet.Unicode )]
        static extern int RegOpenKeyEx( IntPtr hKey, string subKey, uint options, int sam, out IntPtr phkResult );

        #endregion

        #region private methods

        /// <summary>
        /// Create a SafeRegistryHandle using reflection.  SafeRegistryHandle is a private
        /// class so access is limited.
        /// </summary>
        /// <param name="handle">The handle the object should reference</param>
        /// <returns>A new SafeRegistryHandle</returns>
        private static SafeHandle CreateRegistrySafeHandle(IntPtr handle)
        {
            // Passing true as the second argument makes the handle own the native key, so it is
            // closed when the handle is released.
            return (SafeHandle)Activator.CreateInstance(typeof(SafeHandle).Assembly.
                                        GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle"),
                                        BindingFlags.Instance | BindingFlags.NonPublic, null,
                                        new object[] { handle, true }, null);
        }

        /// <summary>
        /// Use reflection to find the RegistryKey.hkey object field and return it.
        /// </summary>
        /// <returns>The private hkey registry key attribute</returns>
        private static FieldInfo GetHkeyField()
        {
            return typeof(RegistryKey).GetField("hkey", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Open the 64-bit sub key for finding the 64-bit Solidworks install location
        /// </summary>
        /// <param name="keyName">the key we're looking at</param>
        /// <returns>the 64-bit root key for Solidworks</returns>
        private static RegistryKey Open64BitKey(string keyName)
        {
            FieldInfo keyHandleField = GetHkeyField();
            RegistryKey localKey = Registry.ClassesRoot;
            // The predefined HKEY_CLASSES_ROOT handle is borrowed; it is not owned here and must
            // not be closed.
            IntPtr keyHandlePtr = ((SafeHandle)keyHandleField.GetValue(localKey)).DangerousGetHandle();
            IntPtr keyOpen = IntPtr.Zero;

            // HKCR/CLSID key values are stored in 64-bit maps, so we'll need to access it specifically
            RegOpenKeyEx(keyHandlePtr, keyName, 0x00000000, KEY_QUERY_VALUE | KEY_WOW64_64KEY, out keyOpen);
            // Need to build the safe handle and create the RegistryKey from it manually
            SafeHandle safeKeyHandle = CreateRegistrySafeHandle(keyOpen);
            // A RegistryKey is built around the native handle because the public API of this
            // framework cannot pick the 64-bit view here.
            return (RegistryKey)Activator.CreateInstance(typeof(RegistryKey),
                                    BindingFlags.Instance | BindingFlags.NonPublic, null,
                                    new object[] { safeKeyHandle, true }, null);
        }

        /// <summary>
        /// Given a major version, find the install path for Solidworks
        /// </summary>
        /// <param name="sw_major_version">Major version of SW to get the exe path for</param>
        /// <returns>The absolute path to the executable as specified in the 
        /// registry for the given Major version of Soldworks.</returns>
        private static string GetPathWithVersion(string sw_major_version)
        {
            // The version-specific ProgID maps to a CLSID whose LocalServer32 default value is the
            // executable path, e.g. "SldWorks.Application.27\CLSID".
            string subKeyPath = "SldWorks.Application." + sw_major_version + @"\CLSID";

            try
            {
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(subKeyPath);

                if (key == null) return "";

                // The ProgID key's default value holds the CLSID string, braces included.
                subKeyPath = @"CLSID\" + (key.GetValue("") as string) + @"\LocalServer32";
                RegistryKey subKey = Registry.ClassesRoot.OpenSubKey(subKeyPath);

                if (subKey == null)
                {
                    // Falls back to the 64-bit registry view when the default view of this process
                    // does not contain the class.
                    subKey = Open64BitKey(subKeyPath);
                    if (subKey == null) return "";
                }

                // The default value of LocalServer32 is the executable path; it may be null if
                // that value is not a string.
                solidWorksExePath= subKey.GetValue("") as string;

                key.Close();
                subKey.Close();

                return solidWorksExePath;
            }
            catch (Exception)
            {
                // Any registry or reflection failure is reported as "not found" with an empty
                // string.
                return "";
            }
        }

        /// <summary>
        /// Utility function for useful for logging purposes, appends a text string with UTF encoding
        /// to a filestream
        /// </summary>
        /// <param name="fs">Open stream to write to</param>
        /// <param name="value">String to write</param>
        private static void AddText(FileStream fs, string value)
        {
            // The encoder is created with the byte order mark option on, though GetBytes itself
            // does not emit the mark.
            byte[] info = new UTF8Encoding(true).GetBytes(value);
            fs.Write(info, 0, info.Length);
        }

        #endregion
    }
}
