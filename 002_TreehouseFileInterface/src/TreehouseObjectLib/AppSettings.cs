/*
 * Keeps user interface preferences and recent paths in one serializable object, stored as a single
 * binary value under the current user's registry hive. ReadSettings loads it with BinaryFormatter
 * through a binder that admits only a few types. When the stored value cannot be read, it deletes
 * that value and falls back to defaults. Most property setters change their field and then call
 * WriteSettings, which reserializes the whole object into that one value and raises
 * NotifySettingsUpdated. RegistrySettingsPath must be set before either path runs, since both open
 * that subkey and neither creates it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using TreehouseFileInterface;
using TreehouseModel;

namespace TreehouseObjectLib
{
    /// <summary>
    /// The stored form is the set of named entries written by GetObjectData and read back by the
    /// protected constructor, not the raw field layout.
    /// </summary>
    [Serializable]
    public class AppSettings : ISerializable
    {
        #region enums

        /// <summary>
        /// Each entry takes its position as its value, so Version0000 is 0, Version0012 is 12 and
        /// LastVersion is 13, the count of numbered entries.
        /// </summary>
        public enum SettingsVersions
        {
            Version0000,
            Version0001,
            Version0002,
            Version0003,
            Version0004,
            Version0005,
            Version0006,
            Version0007,
            Version0008,
            Version0009,
            Version0010,
            Version0011,
            Version0012,
            LastVersion
        }

        #endregion

        #region fields

        /// <summary>
        /// Receives the setting name and its new value as text after each WriteSettings call,
        /// whether or not the registry was actually written.
        /// </summary>
        public delegate void NotifySettingsUpdatedCallback(string name, string value);
        private List<string> templateDirectories = new List<string>();
        private List<string> drawingFolderLocations = new List<string>();
        private string lastAccessedFile = "";
        private string lastExportDirectory = "";
        private string lastImportDirectory = "";
        private bool keepNewNodesOnScreen = true;
        private bool displaySuppressedDocs = true;
        private bool showQuickHelp = true;
        private int numberOfApplicationRuns;
        private bool useLeafGrouping = true;
        private bool useDrawingDrawers = true;
        private bool showConfigNames = true;
        private bool treatPreviewImages = true;
        private bool openCreatedDocumentsAfterExport;
        private bool dontShowFileNameConflictingMessageAgain = false;
        private bool dontShowOpenReadOnlyFileMessageAgain = false;
        private bool importDrawingsWithModels = false;
        private bool includeFileImagesWhenSavingToExcel = false;
        private bool showFileImages = true;
        private bool showFileIcons = true;
        private bool showDocumentName = true;
        private bool displayFileExtensions = true;
        private bool showToolBarButtons = false;
        private bool showHeadUpDisplayButtons = true;
        private bool showTemplates = false;
        private bool showNavigator = false;
        private bool autoSizeNoAnimation = false;
        private bool disableDrop = true;
        private string nodeTemplateStyleOverride;
        /// <summary>
        /// Cache for SettingsFilename; an empty or blank value means the path must be rebuilt on
        /// next access.
        /// </summary>
        private static string settingsFilename = "";
        /// <summary>
        /// Name of the single registry value that holds the whole serialized object.
        /// </summary>
        private static string registrySettingsName = "TreeHousePDMSettings";
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER, empty until RegistrySettingsPath is assigned.
        /// </summary>
        private static string registrySettingsPath = string.Empty;
        private static string _clientSpecificSettingsFileName;
        private bool _enableNodeButtons;
        KeyValuePair<String, CustomProperty.PropertyTypes> lastSelectedCustomProp;
        /// <summary>
        /// Public field left null when nobody listens; WriteSettings checks it before calling.
        /// </summary>
        public NotifySettingsUpdatedCallback NotifySettingsUpdated;
        #endregion

        #region properties

        public string LastAccessedFile
        {
            set
            {
                // Persisting setters store the field first because WriteSettings serializes the
                // current object; reversing the two lines would save the old value.
                this.lastAccessedFile = value;
                this.WriteSettings("LastAccessedFile", value);
            }
            get { return this.lastAccessedFile; }
        }
        public string LastExportDirectory
        {
            set
            {
                this.lastExportDirectory = value;
                this.WriteSettings("LastAccessedFile", value);
            }
            get { return this.lastExportDirectory; }
        }
        public string LastImportDirectory
        {
            set
            {
                this.lastImportDirectory = value;
                this.WriteSettings("LastAccessedFile", value);
            }
            get { return this.lastImportDirectory; }
        }
        public bool KeepNewNodesOnScreen
        {
            set
            {
                this.keepNewNodesOnScreen = value;
                this.WriteSettings("KeepNewNodesOnScreen", value.ToString());
            }
            get { return this.keepNewNodesOnScreen; }
        }
        public int NumberOfApplicationRuns
        {
            set
            {
                this.numberOfApplicationRuns = value;
                this.WriteSettings("NumberOfApplicationRuns", value.ToString());

            }
            get
            {
                return this.numberOfApplicationRuns;
            }
        }
        /// <summary>
        /// Returns the list object itself, so callers edit it in place, and those edits reach the
        /// registry only when some setter next calls WriteSettings.
        /// </summary>
        public List<string> TemplateDirectories
        {
            get
            {
                return this.templateDirectories;
            }
        }
        /// <summary>
        /// Same in-place rule as TemplateDirectories: edits to the returned list are stored only
        /// with the next WriteSettings.
        /// </summary>
        public List<string> DrawingFolderLocations
        {
            get
            {
                return this.drawingFolderLocations;
            }
        }
        public bool DisplaySuppressedDocs
        {
            set
            {
                this.displaySuppressedDocs = value;
                this.WriteSettings("DisplaySuppressedDocs", value.ToString());
            }
            get
            {
                return this.displaySuppressedDocs;
            }
        }
        public bool ShowQuickHelp
        {
            set
            {
                this.showQuickHelp = value;
                this.WriteSettings("ShowQuickHelp", value.ToString());
            }
            get
            {
                return this.showQuickHelp;
            }
        }
        public bool UseLeafGroups
        {
            set
            {
                this.useLeafGrouping = value;
                this.WriteSettings("UseLeafGroups", value.ToString());
            }
            get
            {
                return this.useLeafGrouping;
            }
        }
        public bool UseDrawingDrawers
        {
            set
            {
                this.useDrawingDrawers = value;
                this.WriteSettings("UseDrawingDrawers", value.ToString());
            }
            get
            {
                return this.useDrawingDrawers;
            }
        }
        public bool ShowConfigNames
        {
            set
            {
                this.showConfigNames = value;
                this.WriteSettings("ShowConfigNames", value.ToString());
            }
            get
            {
                return this.showConfigNames;
            }
        }
        public bool TreatPreviewImages
        {
            set
            {
                this.treatPreviewImages = value;
                // Also pushes the value to the static SWPreviewImageReader flag so the reader
                // follows the setting at once; the deserializing constructor does the same on
                // load.
                SWPreviewImageReader.TreatPreviewImages = this.treatPreviewImages;
                this.WriteSettings("TreatPreviewImages", value.ToString());
            }
            get
            {
                return this.treatPreviewImages;
            }
        }
        public bool OpenCreatedDocumentsAfterExport
        {
            set
            {
                this.openCreatedDocumentsAfterExport = value;
                this.WriteSettings("OpenCreatedDocumentsAfterExport", value.ToString());
            }
            get
            {
                return this.openCreatedDocumentsAfterExport;
            }
        }
        /// <summary>
        /// Held only in memory: GetObjectData does not write this field, so it is false again
        /// whenever settings are loaded from the registry.
        /// </summary>
        public bool DontShowFileNameConflictingMessageAgain
        {
            set
            {
                this.dontShowFileNameConflictingMessageAgain = value;
            }
            get
            {
                return this.dontShowFileNameConflictingMessageAgain;
            }
        }
        /// <summary>
        /// Like the flag above, this is not serialized and starts at false after every load.
        /// </summary>
        public bool DontShowOpenReadOnlyFileMessageAgain
        {
            set
            {
                this.dontShowOpenReadOnlyFileMessageAgain = value;
            }
            get
            {
                return this.dontShowOpenReadOnlyFileMessageAgain;
            }
        }
        /// <summary>
        /// Serialized, but this setter does not call WriteSettings, so the change is stored only
        /// when a later persisting setter runs.
        /// </summary>
        public bool ImportDrawingsWithModels
        {
            set
            {
                this.importDrawingsWithModels = value;
            }
            get
            {
                return this.importDrawingsWithModels;
            }
        }
        public bool IncludeFileImagesWhenSavingToExcel
        {
            set
            {
                this.includeFileImagesWhenSavingToExcel = value;
                this.WriteSettings("IncludeFileImagesWhenSavingToExcel", value.ToString());
            }
            get
            {
                return this.includeFileImagesWhenSavingToExcel;
            }
        }
        /// <summary>
        /// The backing field has no initializer and is not serialized, so it is false after each
        /// load until assigned.
        /// </summary>
        public bool EnableTopNodeButtons
        {
            set
            {
                _enableNodeButtons = value;
            }
            get
            {
                return _enableNodeButtons;
            }
        }
        public bool ShowFileImages
        {
            set
            {
                this.showFileImages = value;
                this.WriteSettings("ShowFileImages", value.ToString());
            }
            get
            {
                return this.showFileImages;
            }
        }
        public bool ShowFileIcons
        {
            set
            {
                this.showFileIcons = value;
                this.WriteSettings("ShowFileIcons", value.ToString());
            }
            get
            {
                return this.showFileIcons;
            }
        }
        /// <summary>
        /// Serialized but not written on assignment; it is stored with the next WriteSettings from
        /// another setter.
        /// </summary>
        public bool ShowDocumentName
        {
            set
            {
                this.showDocumentName = value;
            }
            get
            {
                return this.showDocumentName;
            }
        }
        public bool DisplayFileExtensions
        {
            set
            {
                this.displayFileExtensions = value;
                this.WriteSettings("DisplayFileExtensions", value.ToString());
            }
            get
            {
                return this.displayFileExtensions;
            }
        }
        /// <summary>
        /// This flag and the other display flags up to DisableDrop are serialized, but their
        /// setters skip WriteSettings, so their changes are stored only alongside a later
        /// persisting setter.
        /// </summary>
        public bool ShowToolBarButtons
        {
            set
            {
                this.showToolBarButtons = value;
            }
            get
            {
                return this.showToolBarButtons;
            }
        }
        public bool ShowHeadUpDisplayButtons
        {
            set
            {
                this.showHeadUpDisplayButtons = value;
            }
            get
            {
                return this.showHeadUpDisplayButtons;
            }
        }
        public bool ShowTemplates
        {
            set
            {
                showTemplates = value;
            }
            get
            {
                return showTemplates;
            }
        }
        /// <summary>
        /// Not included in GetObjectData, so every load starts it at false.
        /// </summary>
        public bool ShowNavigator
        {
            set
            {
                showNavigator = value;
            }
            get
            {
                return showNavigator;
            }
        }
        public bool AutoSizeNoAnimation
        {
            set
            {
                autoSizeNoAnimation = value;
            }
            get
            {
                return autoSizeNoAnimation;
            }
        }
        public bool DisableDrop
        {
            set
            {
                disableDrop = value;
            }
            get
            {
                return disableDrop;
            }
        }
        public string NodeTemplateStyleOverride
        {
            set
            {
                nodeTemplateStyleOverride = value;
                // Null is passed through as is and clears the override.
                this.WriteSettings("NodeTemplateStyleOverride", value);
            }
            get
            {
                return nodeTemplateStyleOverride;
            }
        }
        /// <summary>
        /// Stored with the object but not written on assignment; its default is a pair with a null
        /// key and the enum's zero value.
        /// </summary>
        public KeyValuePair<String, CustomProperty.PropertyTypes> LastSelectedCustomProp
        {
            set
            {
                lastSelectedCustomProp = value;
            }
            get
            {
                return lastSelectedCustomProp;
            }
        }
        private static string RegistrySettingsName
        {
            get
            {
                return AppSettings.registrySettingsName;
            }
        }

        private static int VersionReading = -1;
        /// <summary>
        /// Builds the path once and caches it. With a client-specific name it is that name combined
        /// with the local application data folder; otherwise it is the fixed settings file name
        /// appended to that folder.
        /// </summary>
        private static string SettingsFilename
        {
            get
            {
                if (string.IsNullOrWhiteSpace(settingsFilename))
                {
                    string settingsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    // Reading ClientSpecificSettingsFileName clears the cache as a side effect,
                    // which is harmless here because the result is assigned right after.
                    if (!string.IsNullOrWhiteSpace(AppSettings.ClientSpecificSettingsFileName))
                    {
                        settingsFilename = Path.Combine(settingsDirectory, AppSettings.ClientSpecificSettingsFileName);
                    }
                    else
                    {
                        settingsFilename = settingsDirectory + @"\TreehouseUISettings.settings";
                    }
                    Trace.WriteLine(settingsFilename);

                }
                return settingsFilename;
            }
        }
        public static string ClientSpecificSettingsFileName
        {
            set
            {
                _clientSpecificSettingsFileName = value;
            }
            get
            {
                // Every read empties the settingsFilename cache, so a changed client name takes
                // effect at the next SettingsFilename access; assigning the name alone does not
                // clear it.
                settingsFilename = string.Empty;
                return _clientSpecificSettingsFileName;
            }
        }
        #endregion

        #region static methods

        /// <summary>
        /// Returns the stored settings, or a fresh instance built from defaults when the subkey or
        /// value is absent or the value cannot be deserialized, so the result is never null.
        /// </summary>
        public static AppSettings ReadSettings()
        {
            AppSettings settings = null;
            RegistryKey key = Registry.CurrentUser.OpenSubKey(AppSettings.RegistrySettingsPath);
            if (key != null)
            {
                // The presence test searches the space-joined list of value names for the settings
                // name as a substring.
                if (string.Join(" ", key.GetValueNames()).IndexOf(AppSettings.RegistrySettingsName) >= 0)
                {
                    // The value is cast to a byte array, copied into a memory stream and rewound
                    // so the formatter starts reading at the first byte.
                    byte[] buffer = (byte[])(key.GetValue(AppSettings.RegistrySettingsName));
                    using (MemoryStream serializationStream = new MemoryStream())
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Binder = new SettingsBinder();
                        serializationStream.Write(buffer, 0, buffer.Length);
                        serializationStream.Seek(0, SeekOrigin.Begin);
                        try
                        {
                            settings = (AppSettings)formatter.Deserialize(serializationStream);
                        }
                        catch (Exception)
                        {
                            // A blob that fails to deserialize, including one naming a type the
                            // binder rejects or lacking a required entry, is deleted so the next
                            // start begins from defaults instead of failing the same way.
                            RegistryKey writableKey = Registry.CurrentUser.OpenSubKey(AppSettings.RegistrySettingsPath, true);
                            if (writableKey != null)
                            {
                                writableKey.DeleteValue(RegistrySettingsName);
                                writableKey.Close();
                            }
                        }
                    }
                }
                key.Close();
            }
            if (settings != null)
            {
                return settings;
            }
            return new AppSettings();
        }

        /// <summary>
        /// The registry always receives the full serialized object; name and value are used only to
        /// tell NotifySettingsUpdated what changed.
        /// </summary>
        public void WriteSettings(string name, string value)
        {
            // Opened writable but not created: if the subkey is absent the write is skipped and
            // the callback below still runs.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(AppSettings.RegistrySettingsPath, true);
            if (key != null)
            {
                IFormatter formatter = new BinaryFormatter();
                MemoryStream serializationStream = new MemoryStream();
                formatter.Serialize(serializationStream, this);
                byte[] buffer = serializationStream.ToArray();

                // Overwrites the single binary value each time, so the last call to serialize
                // wins.
                key.SetValue(RegistrySettingsName, buffer, RegistryValueKind.Binary);
                serializationStream.Dispose();
                key.Close();
            }
            if (NotifySettingsUpdated != null)
                NotifySettingsUpdated(name, value);
        }

        #endregion

        #region non-static methods

        /// <summary>
        /// Static and shared by every instance; assign it before ReadSettings or any persisting
        /// setter.
        /// </summary>
        public static string RegistrySettingsPath
        {
            get { return registrySettingsPath; }
            set { registrySettingsPath = value;}
        }
        /// <summary>
        /// Private, so outside code gets instances only from ReadSettings; field initializers
        /// supply every other default.
        /// </summary>
        private AppSettings()
        {
            this.templateDirectories = SolidWorksPath.SWTemplatesFolders;
        }

        /// <summary>
        /// Entries up to displayFileExtensions are required: if one is absent, the
        /// SerializationInfo getter throws, the object is not built, and ReadSettings deletes the
        /// stored blob.
        /// </summary>
        protected AppSettings(SerializationInfo info, StreamingContext context)
        {
            int version = VersionReading;

            this.templateDirectories = (List<string>)info.GetValue("templateDirectories", typeof(List<string>));
            this.lastAccessedFile = info.GetString("lastAccessedFile");
            this.lastExportDirectory = info.GetString("lastExportDirectory");
            this.keepNewNodesOnScreen = info.GetBoolean("keepNewNodesOnScreen");
            this.showQuickHelp = info.GetBoolean("showQuickHelp");
            this.numberOfApplicationRuns = info.GetInt32("numberOfApplicationRuns");
            this.useLeafGrouping = info.GetBoolean("useLeafGrouping");
            this.useDrawingDrawers = info.GetBoolean("useDrawingDrawers");
            this.showConfigNames = info.GetBoolean("showConfigNames");
            this.treatPreviewImages = info.GetBoolean("treatPreviewImages");
            SWPreviewImageReader.TreatPreviewImages = this.treatPreviewImages;
            this.lastImportDirectory = info.GetString("lastImportDirectory");
            this.openCreatedDocumentsAfterExport = info.GetBoolean("openCreatedDocumentsAfterExport");
            this.importDrawingsWithModels = info.GetBoolean("importDrawingsWithModels");
            this.drawingFolderLocations = (List<string>)info.GetValue("drawingFolderLocations", typeof(List<string>));
            this.displaySuppressedDocs = info.GetBoolean("displaySuppressedDocs");
            this.includeFileImagesWhenSavingToExcel = info.GetBoolean("includeFileImagesWhenSavingToExcel");
            this.showDocumentName = info.GetBoolean("showDocumentName");
            this.lastSelectedCustomProp = (KeyValuePair<String, CustomProperty.PropertyTypes>)info.GetValue("lastSelectedCustomProp", typeof(KeyValuePair<String, CustomProperty.PropertyTypes>));

            this.displayFileExtensions = info.GetBoolean("displayFileExtensions");
            // The later entries share one try block, so an absent entry stops reading there and
            // the remaining fields keep their initializer defaults. For example, a blob lacking
            // showFileImages keeps its stored showToolBarButtons but leaves showFileImages,
            // showFileIcons, showHeadUpDisplayButtons and showTemplates at true, true, true and
            // false.
            try
            {

                this.showToolBarButtons = info.GetBoolean("showToolBarButtons");
                this.showFileImages = info.GetBoolean("showFileImages");
                this.showFileIcons = info.GetBoolean("showFileIcons");
                this.showHeadUpDisplayButtons = info.GetBoolean("showHeadUpDisplayButtons");

                this.showTemplates = info.GetBoolean("showTemplates");

                this.autoSizeNoAnimation = info.GetBoolean("autoSizeNoAnimation");

                this.disableDrop = info.GetBoolean("disableDrop");

                this.nodeTemplateStyleOverride = info.GetString("nodeTemplateStyleOverride");
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Writes each persisted field under the name the deserializing constructor reads, and
        /// entry order is irrelevant because lookups are by name. A new entry must also be read in
        /// that constructor, inside the try block if older blobs lack it. Any new field type must
        /// also be added to SettingsBinder.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("templateDirectories", this.templateDirectories);
            info.AddValue("lastAccessedFile", this.lastAccessedFile);
            info.AddValue("lastExportDirectory", this.lastExportDirectory);
            info.AddValue("keepNewNodesOnScreen", this.keepNewNodesOnScreen);
            info.AddValue("showQuickHelp", this.showQuickHelp);
            info.AddValue("numberOfApplicationRuns", this.numberOfApplicationRuns);
            info.AddValue("useLeafGrouping", this.useLeafGrouping);
            info.AddValue("useDrawingDrawers", this.useDrawingDrawers);
            info.AddValue("showConfigNames", this.showConfigNames);
            info.AddValue("treatPreviewImages", this.treatPreviewImages);
            info.AddValue("lastImportDirectory", this.lastImportDirectory);
            info.AddValue("openCreatedDocumentsAfterExport", this.openCreatedDocumentsAfterExport);
            info.AddValue("importDrawingsWithModels", this.importDrawingsWithModels);
            info.AddValue("drawingFolderLocations", this.drawingFolderLocations);
            info.AddValue("displaySuppressedDocs", this.displaySuppressedDocs);
            info.AddValue("includeFileImagesWhenSavingToExcel", this.includeFileImagesWhenSavingToExcel);
            info.AddValue("showDocumentName", this.showDocumentName);
            info.AddValue("displayFileExtensions", this.displayFileExtensions);
            info.AddValue("showFileIcons", this.showFileIcons);
            info.AddValue("showFileImages", this.showFileImages);
            info.AddValue("lastSelectedCustomProp", this.lastSelectedCustomProp);

            info.AddValue("showToolBarButtons", this.showToolBarButtons);
            info.AddValue("showHeadUpDisplayButtons", this.showHeadUpDisplayButtons);

            info.AddValue("showTemplates", showTemplates);

            info.AddValue("autoSizeNoAnimation", autoSizeNoAnimation);

            info.AddValue("disableDrop", disableDrop);

            info.AddValue("nodeTemplateStyleOverride", nodeTemplateStyleOverride);
        }
        #endregion

        /// <summary>
        /// Limits deserialization to the four listed types; a request for any other type throws,
        /// which ReadSettings turns into deleting the stored value.
        /// </summary>
        private sealed class SettingsBinder : SerializationBinder
        {
            private static readonly Type[] allowedTypes = new Type[]
            {
                typeof(AppSettings),
                typeof(List<string>),
                typeof(KeyValuePair<String, CustomProperty.PropertyTypes>),
                typeof(CustomProperty.PropertyTypes)
            };

            /// <summary>
            /// The assembly name is ignored, and a type matches when its name equals the requested
            /// one once version, culture and public key token parts are stripped from both.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                string requestedName = WithoutVersions(typeName);
                foreach (Type type in allowedTypes)
                {
                    if (WithoutVersions(type.FullName) == requestedName)
                        return type;
                }
                throw new SerializationException("Unexpected type in settings: " + typeName);
            }

            private static string WithoutVersions(string name)
            {
                // Each removed part runs from its comma to the next comma or closing bracket, so
                // generic argument names are cleaned too: 'System.String, mscorlib,
                // Culture=neutral' becomes 'System.String, mscorlib'. A null name becomes empty so
                // the replace does not throw.
                return Regex.Replace(name ?? "", @",\s*(Version|Culture|PublicKeyToken)=[^,\]]*", "");
            }
        }
    }
}
