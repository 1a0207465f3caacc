/*
 * Models one CAD document (part, assembly, drawing or attachment) as a node in a tree. Each node
 * holds named configurations; each configuration lists child nodes with instance and suppression
 * counts, and each child records which parent configurations use it. A node is built either from a
 * template (a new document) or from a file on disk (an existing document); for existing documents
 * only the changes made in a session are tracked and serialized, and on reload that stub is merged
 * into a freshly imported tree. Two static registries keyed by lower-cased file name keep names
 * unique among rooted nodes and map each existing file to one node. ReadDocumentNode must run
 * RunPostDeserializationProcesses after the whole graph is deserialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using TreehouseFileInterface;
using TreehouseObjectLib;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using System.Windows.Threading;
using System.Windows;

namespace TreehouseModel
{
    /// <summary>
    /// Serialized with BinaryFormatter through ISerializable, so the field list below is not
    /// written automatically: only what GetObjectData adds is stored, and the protected constructor
    /// must read the same keys under the same version checks.
    /// </summary>
    [Serializable]
    public class DocumentNode : INotifyPropertyChanged, ISerializable
    {
        /// <summary>
        /// Callback shape for handing a preview bitmap to a node; SetDocumentPreview matches it.
        /// </summary>
        public delegate void DocumentPreviewSetDelegateType(DocumentNode doc, BitmapSource b);
        /// <summary>
        /// Callback shape used by ReadDocumentNodeTreeAndThenInvoke to return the read tree and the
        /// stored root configuration name on the dispatcher's thread.
        /// </summary>
        public delegate void DocumentNodeReadCompleteDelegateType(DocumentNode node, String rootConfigName);

        /// <summary>
        /// Source of Id values; every constructor except the serialization one takes the next
        /// value, so ids are unique only within one process run.
        /// </summary>
        private static int nodeCount = 0;
        /// <summary>
        /// Process-wide registry of lower-cased Filename to node for nodes that are roots, have
        /// parents or are being saved as new; AddUniqueFilenameFromNode throws on a repeat, so it
        /// enforces one node per file name across all trees.
        /// </summary>
        private static Dictionary<String, DocumentNode> UniqueFilenames = new Dictionary<string, DocumentNode>();
        /// <summary>
        /// Process-wide map from lower-cased existing file name (no folder) to the node loaded for
        /// that file. Because the key has no directory, two existing files with the same name in
        /// different folders share one key.
        /// </summary>
        private static ConcurrentDictionary<String, DocumentNode> ExistingDocuments = new ConcurrentDictionary<string, DocumentNode>();
        public static double Zoom { get; set; } = 1d;//Need to find another way since WPF uses device dependant units.

        //images
        string importedFileName = "";
        /// <summary>
        /// Shared fallback preview for nodes without their own image, loaded on first use by
        /// PreviewImage and reset by InitializeNodeImages.
        /// </summary>
        private static BitmapSource noImage = null;
        /// <summary>
        /// Shared fallback preview for drawings, loaded once and kept for the life of the process.
        /// </summary>
        private static BitmapSource drawingImage = null;
        [NonSerialized]
        private AppSettings Settings;

        //Model fields
        Dictionary<string, Configuration> configurations = new Dictionary<string, Configuration>();
        /// <summary>
        /// Child map read only from version-0 files; RunPostDeserializationProcesses turns it into
        /// configuration children and then sets it to null.
        /// </summary>
        Dictionary<DocumentNode, int> version0Children;
        HashSet<DocumentNode> modelReferences = new HashSet<DocumentNode>();
        HashSet<DocumentNode> externalReferences = new HashSet<DocumentNode>();
        /// <summary>
        /// Per existing file path, the child configuration names removed in this session, so that a
        /// later session can repeat the removals on the freshly loaded document.
        /// </summary>
        Dictionary<string, List<string>> removedChildNodes = new Dictionary<string, List<string>>();

        /// <summary>
        /// Parent document -&gt; parent configuration name -&gt; the child components in that
        /// configuration that instance this node. HasParents, ParentCount, Parents and root
        /// connection are all derived from it.
        /// </summary>
        Dictionary<DocumentNode, Dictionary<string, HashSet<ChildComponent>>> parentChildRelationships = new Dictionary<DocumentNode, Dictionary<string, HashSet<ChildComponent>>>();
        
        SWDefaultProperties defaultProperties;
        HashSet<CustomProperty> customProperties = new HashSet<CustomProperty>();
        string activeConfiguration;
        DocumentTemplate template;
        String saveAsNewPath = "";
        string existingFullPath = "";
        string existingDocumentType = "";
        string existingFilename = "";
        BitmapSource previewImage;
        BitmapSource nodeIcon;
        BitmapSource stateIcon;
        List<String> loadingMessages;
        /// <summary>
        /// Assigned from nodeCount in every normal constructor; not written by GetObjectData.
        /// </summary>
        long id;
        long pasteShared;
        /// <summary>
        /// True means there is nothing left to load. The serialization constructor sets it to false
        /// for existing and save-as-new stubs so LoadExistingDocument runs once during
        /// post-deserialization.
        /// </summary>
        bool isExistingLoaded = true;
        string name;
        DocumentTypeEnum existingTypeEnum;
        bool isMissingComponent;
        bool NoReadAccessToFile;
        /// <summary>
        /// Set when the document-level properties of an existing document were edited; only then
        /// are defaultProperties and customProperties serialized for it.
        /// </summary>
        bool existingPropertyChanged;
        bool isRoot;
        /// <summary>
        /// The three NonSerialized fields below are per-session export state and are not written by
        /// GetObjectData.
        /// </summary>
        [NonSerialized]
        bool hasBeenWritten;
        [NonSerialized]
        OverwriteActionType overwriteAction;
        [NonSerialized]
        bool closeDocWhenFinished = true;
        /// <summary>
        /// The field: target keeps the compiler-generated delegate field out of serialization, so
        /// UI subscribers are never written to the file.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Frees the GDI bitmap handle created in GetBitmapFormResource; the handle from GetHbitmap
        /// belongs to the caller.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);


        /// <summary>
        /// Yields every child of the first configuration in the dictionary's enumeration order,
        /// plus drawing children of every later configuration. Configurations normally share their
        /// non-drawing children, so only one set is walked; drawings can differ per configuration.
        /// A drawing listed under several configurations is yielded once for each of them. Yields
        /// nothing when there are no configurations.
        /// </summary>
        public IEnumerable ConfigurationChildren()
        {
            bool firstConfig = true;
            foreach (KeyValuePair<string, Configuration> pair in configurations)
            {
                foreach (KeyValuePair<DocumentNode, Dictionary<string, ChildComponent>> childPair in pair.Value.ChildDocuments)
                {
                    // firstConfig turns false after the first outer pass, so from then on only
                    // drawings get through.
                    if (firstConfig || childPair.Key.IsDrawing)//We only should enumerate the children of the first configuration to prevent enumerating the same set over and over again. Regardless, we need to include drawings.
                        yield return childPair.Key;
                }
                firstConfig = false;
            }
        }
        public string ImportedFileName
        {
            get { return importedFileName; }
            set { importedFileName = value; }
        }
        /// <summary>
        /// Same walk as ConfigurationChildren but stops after the first configuration and skips
        /// drawings, so drawings that exist only in later configurations never appear.
        /// </summary>
        public IEnumerable NonDrawingChildren()
        {
            foreach (KeyValuePair<string, Configuration> pair in configurations)
            {
                foreach (KeyValuePair<DocumentNode, Dictionary<string, ChildComponent>> childPair in pair.Value.ChildDocuments)
                {
                    if (!childPair.Key.IsDrawing)//we don't include drawings.
                        yield return childPair.Key;
                }
                // The break limits the outer loop to the first configuration in enumeration order.
                break;
            }
        }
        /// <summary>
        /// Yields every child document, drawings included, of the first configuration only; yields
        /// nothing when there are no configurations.
        /// </summary>
        public IEnumerable GetChildComponent()
        {
            foreach (KeyValuePair<string, Configuration> pair in configurations)
            {
                foreach (KeyValuePair<DocumentNode, Dictionary<string, ChildComponent>> childPair in pair.Value.ChildDocuments)
                {
                    yield return childPair.Key;
                }
                break;
            }
        }
        public IEnumerable Configurations()
        {
            foreach (KeyValuePair<string, Configuration> pair in configurations)
            {
                yield return pair.Value;
            }
        }
        public int ConfigurationCount
        {
            get
            {
                return configurations.Count;
            }
        }
        public long Id
        {
            set
            {
                id = value;
            }
            get
            {
                return id;
            }
        }
        public long lPasteShared
        {
            set
            {
                pasteShared = value;
            }
            get
            {
                return pasteShared;
            }
        }
        public HashSet<CustomProperty> CustomProperties { get { return customProperties; } }
        public SWDefaultProperties DefaultProperties { get { return defaultProperties; } set { defaultProperties = value; } }
        /// <summary>
        /// Falls back in order: the node's own value, then the template's active configuration,
        /// then an empty string, so callers never receive null.
        /// </summary>
        public String ActiveConfiguration
        {
            get
            {
                if (!String.IsNullOrEmpty(activeConfiguration))
                    return activeConfiguration;
                else if (template != null)
                    return template.ActiveConfiguration;
                else
                    return String.Empty;
            }
            set
            {
                activeConfiguration = value;
            }
        }
        /// <summary>
        /// Signals that this node was generated from an existing document.
        /// </summary>
        public bool IsExistingDocument { get; private set; }
        /// <summary>
        /// Signals that the node was generated from a template but that it is in the process of becoming an existing file.
        /// </summary>
        private bool isSaveAsNewDoc;
        public bool IsSaveAsNewDoc
        {
            get { return isSaveAsNewDoc; }
            // Setting true clears IsExistingDocument because a node is either existing or on its
            // way to becoming one; setting false leaves IsExistingDocument as it is.
            set
            {
                if (value)
                    IsExistingDocument = false;//it can only be one or the other.
                isSaveAsNewDoc = value;
            }
        }
        public bool IsMissingComponent
        {
            get { return isMissingComponent; }
        }
        bool isVirtual;
        public bool IsVirtual
        {
            get { return isVirtual; }
            internal set { isVirtual = value; }
        }
        public string Name2 { get; set; }
        
        public String SaveAsNewPath { get { return saveAsNewPath; } set { saveAsNewPath = value; } }
        public String ExistingFullPath { get { return existingFullPath; } }

        public DocumentTemplate Template
        {
            get { return template; }
            set { template = value; }
        }

        public bool Expanded { get; set; }

        /// <summary>
        /// Existing and save-as-new nodes derive the extension from their stored document type;
        /// template-based nodes take it from the template.
        /// </summary>
        public string Extension {
            get
            {
                if (IsExistingDocument || isSaveAsNewDoc)
                {
                    return DocumentTemplate.GetExtension(existingDocumentType);
                }
                else
                {
                    return template.Extension;
                }
            }
        }

        public List<string> LoadingMessages
        {
            get { return loadingMessages; }
        }

        /// <summary>
        /// When the settings say not to show the document name, the label is the value of the
        /// custom property whose name matches the last selected property key, or "N/A" when that
        /// value is a link expression, or an empty string when no property matches. Otherwise it is
        /// the imported name for virtual nodes, else Filename or Name depending on whether
        /// extensions are shown.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string shortName = "";
                if (!Settings.ShowDocumentName)
                {
                    foreach (CustomProperty property in this.CustomProperties)
                    {
                        if (property.PropertyName == Settings.LastSelectedCustomProp.Key)
                        {
                            shortName = IsValueTextExp ? "N/A" : property.StringValue;
                            break;
                        }
                    }
                }
                else
                    shortName = (IsVirtual && ImportedFileName.Length > 0) ? ImportedFileName :
                        (Settings.DisplayFileExtensions ? Filename : Name);


                return shortName;
            }
        }

        public bool IsValueTextExp
        {
            get
            {
                bool isExp = false;
                if (!Settings.ShowDocumentName)
                {
                    foreach (CustomProperty property in this.CustomProperties)
                    {
                        if (property.PropertyName == Settings.LastSelectedCustomProp.Key && property is CustomStringProperty)
                        {
                            string dispName = (IsVirtual && ImportedFileName.Length > 0) ? ImportedFileName : Filename;
                            string exp = "@" + dispName + "\"";
                            if (property.StringValue.Contains("\"SW-") && property.StringValue.Contains(exp))
                                isExp = true;
                            break;
                        }
                    }
                }
                return isExp;
            }
        }

        /// <summary>
        /// The setter keeps only the name without extension. The getter returns the stored on-disk
        /// name for existing documents, the name plus the extension of the stored type for
        /// save-as-new, and otherwise the name plus the template extension unless the lower-cased
        /// name already ends with it. Example: template extension .sldprt and name Bracket gives
        /// Bracket.sldprt, while name bracket.sldprt is returned unchanged.
        /// </summary>
        public string Filename
        {
            set { name = System.IO.Path.GetFileNameWithoutExtension(value); }
            get
            {
                if (IsExistingDocument && !IsSaveAsNewDoc)
                    return existingFilename;
                else if (IsSaveAsNewDoc)
                    return name + DocumentTemplate.GetExtension(existingDocumentType);
                else if (template != null && name.ToLower().EndsWith(template.Extension))
                    return name;
                else
                    return name + template.Extension;
            }
        }
        /// <summary>
        /// Renaming keeps the UniqueFilenames registry in step, because a registered node is keyed
        /// by its Filename, which is derived from name. The old key must be removed before the
        /// assignment, since afterwards the lookup would use the new name. If removal throws
        /// because the node is not registered under its current name, the name stays unchanged.
        /// </summary>
        public String Name
        {
            set
            {
                if (name == value)
                    return;
                if (isRoot || HasParents || isSaveAsNewDoc)
                {//RemoveUniqueFilenameWithNode only works with renames of a document with a root or parents or a save as new, otherwise, we wouldn't have added unique filename in the first place.
                    RemoveUniqueFilenameWithNode(this);//The Filename property is used to remember this document, so it must be removed from uniqueness lookup before we rename the doc
                }
                name = value;
                Notify("Name");
                // Marks this node and, through ChangedSinceSave, every ancestor as needing a save.
                ChangedSinceSave = true;//Doesn't require a solidify, but does require a save.
                if (isRoot || HasParents || isSaveAsNewDoc)
                    AddUniqueFilenameFromNode(this);
            }
            get
            {
                return name;
            }
        }
        /// <summary>
        /// True when no node holds this file name or when the holder is this node itself.
        /// </summary>
        public bool IsNameUnique
        {
            get
            {
                return FilenameIsUnique(Filename) || DocumentNodeWithFilename(Filename) == this;
            }
        }
        /// <summary>
        /// Existing and save-as-new nodes report the type stored from the file; template nodes
        /// report the template's type; a node with neither reports "unknown".
        /// </summary>
        public String DocumentType
        {
            get
            {
                if (IsExistingDocument || isSaveAsNewDoc)
                {
                    return existingDocumentType;
                }
                else if (template != null)
                {
                    return template.DocumentType;
                }
                else
                    return "unknown";
            }
        }

        /// <summary>
        /// Same choice as DocumentType, but returns the enum and DocumentTypeEnum.Unknown when
        /// there is no source.
        /// </summary>
        public DocumentTypeEnum DocumentTypeEnum
        {
            get
            {
                if (IsExistingDocument || isSaveAsNewDoc)
                    return existingTypeEnum;
                else if (template != null)
                    return template.DocumentTypeEnum;
                else
                    return DocumentTypeEnum.Unknown;
            }
        }
        /// <summary>
        /// The type tests here compare DocumentType with fixed lower-case strings, the same ones
        /// InitializeExisting assigns from file extensions.
        /// </summary>
        public bool IsPart
        {
            get
            {
                return (DocumentType == "part");
            }
        }
        public bool IsAssembly
        {
            get
            {
                return (DocumentType == "assembly");
            }
        }
        public bool IsDrawing { get { return (DocumentType == "drawing"); } }
        public bool IsAttachment
        {
            get
            {
                return (DocumentType == "attachment");
            }
        }
        /// <summary>
        /// For any of several reasons we may not open an existing model, but we still need to pack and go from the path the model is suppose to live at.
        /// </summary>
        public bool IsNoReadAccessToFile
        {
            get { return NoReadAccessToFile; }
            set { NoReadAccessToFile = value; }
        }
        public bool IsWeldMentCutlist
        {
            get
            {
                return (DocumentType == "weldmentcutlist");
            }
        }
        /// <summary>
        /// Becoming root connects this node and its subtree with itself as root, which registers
        /// their names. Losing root status disconnects it only if no other path to a root remains.
        /// Assigning the current value does nothing.
        /// </summary>
        public bool IsRoot
        {
            set
            {
                if (isRoot != value)
                {
                    isRoot = value;
                    if (isRoot)
                        SetConnectedToRoot(this);
                    else
                        SetDisconnectedFromRoot();
                }
            }
            get
            {
                return isRoot;
            }
        }
        public DocumentNode Root
        {
            get { return root; }
        }
        public bool HasBeenWritten
        {
            get { return hasBeenWritten; }
            set { hasBeenWritten = value; }
        }
        public OverwriteActionType OverwriteAction
        {
            get { return overwriteAction; }
            set { overwriteAction = value; }
        }

        public bool CloseDocWhenFinished
        {
            get { return closeDocWhenFinished; }
            set { closeDocWhenFinished = value; }
        }

        /// <summary>
        /// Loads an embedded image by manifest resource name and converts it to a WPF BitmapSource
        /// through a GDI bitmap handle, which is released with DeleteObject once the BitmapSource
        /// exists. Returns null when no resource has that name.
        /// </summary>
        private static BitmapSource GetBitmapFormResource(string imageName)
        {
            var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(imageName);
            if (stream == null)  // If they rename the image resource but don't update the code
            {
                return null;
            }
            var hBitmap = new System.Drawing.Bitmap(stream).GetHbitmap();
            BitmapSource myBitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);
            return myBitmap;
        }
        /// <summary>
        /// Converts a GDI+ bitmap to a frozen WPF image by encoding it as PNG into memory and
        /// decoding it again.
        /// </summary>
        public static BitmapSource Bitmap2BitmapImage(System.Drawing.Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);//Cannot pass in PNG as static.

                // Rewinds so the decoder reads the PNG from its start.
                stream.Position = 0;
                BitmapImage result = new BitmapImage();
                result.BeginInit();
                // According to MSDN, "The default OnDemand cache option retains access to the stream until the image is needed." - http://msdn.microsoft.com/en-us/library/system.windows.media.imaging.bitmapimage.bitmapcacheoption.aspx
                // Force the bitmap to load right now so we can dispose the stream.
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.StreamSource = stream;
                result.EndInit();
                // A frozen Freezable can be read from any thread, so the result can be handed
                // across threads.
                result.Freeze();
                return result;
            }
        }

        /// <summary>
        /// Returns the explicitly set preview if there is one, else a shared drawing picture for
        /// drawings, else a shared "no image" picture. The shared images are loaded on first
        /// request and may be null if the resource is missing.
        /// </summary>
        public BitmapSource PreviewImage
        {
            get
            {
                if (previewImage != null)
                    return previewImage;

                if (DocumentType == "drawing")
                {
                    if (drawingImage == null)
                        drawingImage = GetBitmapFormResource("TreehouseObjectLib.Images.drawing.png");

                    return drawingImage;
                }

                if (noImage == null)
                    noImage = GetBitmapFormResource("TreehouseObjectLib.Images.NoImage.png");

                return noImage;
            }
            // Raises PropertyChanged so bound views refresh the preview.
            set
            {
                previewImage = value;
                Notify("PreviewImage");
            }
        }
        private BitmapSource nodeSMIcon;
        public BitmapSource NodeSMIcon
        {
            get { return nodeSMIcon; }
            set { nodeSMIcon = value; }
        }
        public BitmapSource NodeIcon
        {
            get { return nodeIcon; }
            set { nodeIcon = value; }
        }

        /// <summary>
        /// Loads a fresh warning icon on each call: 32 selects the 32-pixel image, and any other
        /// size, 24 included, gets the 24-pixel one.
        /// </summary>
        public BitmapSource GetWarningNodeIcon(int iSize)
        {
            BitmapSource bmpSource = null;
            
            switch (iSize)
            {
                case 24:
                    bmpSource = GetBitmapFormResource("TreehouseObjectLib.Images.I_Warning_24.png");
                    break;
                case 32:
                    bmpSource = GetBitmapFormResource("TreehouseObjectLib.Images.I_Warning_32.png");
                    break;
                default:
                    bmpSource = GetBitmapFormResource("TreehouseObjectLib.Images.I_Warning_24.png");
                    break;
            }

            return bmpSource;
        }

        public BitmapSource StateIcon
        {
            get
            {
                return stateIcon;
            }
            set
            {
                stateIcon = value;
            }
        }
        public HashSet<DocumentNode> ModelReferences
        {
            get { return modelReferences; }
        }
        public HashSet<DocumentNode> ExternalReferences
        {
            get { return externalReferences; }
        }

        /// <summary>
        /// Contains nodes that are attached to existing documents and contain changes in this session.
        /// </summary>
        internal HashSet<DocumentNode> ExistingChildNodesThatContainChanges;
        /// <summary>
        /// Contains configurations that are attached to existing documents and that are different from the configuration attached to this node.
        /// </summary>
        HashSet<Configuration> ConfigurationsThatContainChanges;
        /// <summary>
        /// Contains configurations that are attached to existing documents but that are not actually represented in the document as it currently exists.
        /// </summary>
        HashSet<Configuration> AddedConfigurations;
        /// <summary>
        /// Signals only that this particular item has been changed, not that any of its children have been changed.
        /// </summary>
        public bool ThisExistingNodeContainsChanges
        {
            get
            {
                return (ConfigurationsThatContainChanges != null && ConfigurationsThatContainChanges.Count > 0) ||
                    (AddedConfigurations != null && AddedConfigurations.Count > 0) ||
                    (IsExistingDocument && existingPropertyChanged);
            }
        }
        /// <summary>
        /// Signals that this item, or a child contained under this item, has been changed.
        /// </summary>
        internal bool ThisExistingNodeOrChildContainsChanges
        {
            get
            {
                return ThisExistingNodeContainsChanges ||
                    (ExistingChildNodesThatContainChanges != null && ExistingChildNodesThatContainChanges.Count > 0);
            }
        }

        /// <summary>
        /// Set only by the serialization constructor for existing and save-as-new nodes read from a
        /// file.
        /// </summary>
        bool isStub;
        public bool IsStub
        {
            get { return isStub; }
        }

        bool changedSinceSave;
        /// <summary>
        /// Setting true walks up to every parent, so all ancestors need saving. Setting false walks
        /// down to every child from ConfigurationChildren, so a save clears the whole subtree.
        /// Assigning the current value returns early, which is what ends both recursions.
        /// NeedsSaveStatusChanged fires only on a real change.
        /// </summary>
        public bool ChangedSinceSave
        {
            get { return changedSinceSave; }
            set
            {
                if (value != changedSinceSave)
                {
                    changedSinceSave = value;
                    if (changedSinceSave)
                    {
                        foreach (KeyValuePair<DocumentNode, Dictionary<string,HashSet<ChildComponent>>> parPair in ParentChildRelationships)
                        {
                            parPair.Key.ChangedSinceSave = true;
                        }
                    }
                    else
                    {
                        foreach (DocumentNode node in ConfigurationChildren())
                        {
                            node.ChangedSinceSave = false;
                        }
                    }
                    if (NeedsSaveStatusChanged != null)
                        NeedsSaveStatusChanged(this, EventArgs.Empty);

                }
            }
        }

        public int NumberOfConfigurationsThatContainChanges
        {
            get
            {
                if (ConfigurationsThatContainChanges != null)
                    return ConfigurationsThatContainChanges.Count;
                return 0;
            }
        }

        /// <summary>
        /// Created on first access so CustomExpanderItems never returns null.
        /// </summary>
        private List<KeyValuePair<String, String>> _customExpanderItems;
        public List<KeyValuePair<String, String>> CustomExpanderItems
        {
            get
            {
                if (_customExpanderItems == null)
                    _customExpanderItems = new List<KeyValuePair<string, string>>();
                return _customExpanderItems;
            }
        }

        public event EventHandler ConfigurationAdded;
        public event EventHandler ExistingStatusChanged;
        public event EventHandler NeedsSaveStatusChanged;

        /// <summary>
        /// Name used for the configuration created when a document has no configuration information
        /// of its own, and the fallback in GetConfiguration for missing components.
        /// </summary>
        public const String DefaultConfigName = "Default";




        /// <summary>
        /// Sets the preview.
        /// </summary>
        public static void SetDocumentPreview(DocumentNode doc, BitmapSource bmpSource)
        {
            doc.PreviewImage = bmpSource;
        }

        /// <summary>
        /// Reads fields in the layout of the file version held by SerializationHelper.Singleton, so
        /// that singleton must describe the stream being read. Version 0 files are rebuilt from
        /// their template. New documents read their full configurations and relationships. Existing
        /// and save-as-new documents read only their path, type and change sets and become stubs,
        /// to be replaced by a fresh import in RunPostDeserializationProcesses.
        /// </summary>
        protected DocumentNode(SerializationInfo info, StreamingContext context)
        {
            this.name = info.GetString("name");
            this.isRoot = info.GetBoolean("isRoot");
            if (SerializationHelper.Singleton.Version >= SerializationHelper.FileVersion.Version0003)
            {//isSaveAsNewDoc was introduced to node in version 3, which is why we have to do a version check.
                this.isSaveAsNewDoc = info.GetBoolean("isSaveAsNewDoc");
            }

            // Version 0 stored children directly on the node; configurations are recreated from
            // the template, or a single Default when there is none, and the children are attached
            // later because the child nodes may not be fully deserialized yet.
            if (SerializationHelper.Singleton.Version < SerializationHelper.FileVersion.Version0001)
            {
                version0Children = info.GetValue("children", typeof(Dictionary<DocumentNode, int>)) as Dictionary<DocumentNode, int>;
                this.customProperties = info.GetValue("customProperties", typeof(HashSet<CustomProperty>)) as HashSet<CustomProperty>;
                this.defaultProperties = info.GetValue("defaultProperties", typeof(SWDefaultProperties)) as SWDefaultProperties;
                template = info.GetValue("template", typeof(DocumentTemplate)) as DocumentTemplate;
                if (template != null)
                {
                    int count = template.TemplateConfigurations.Count;
                    foreach (TemplateConfiguration templateConfig in template.TemplateConfigurations)
                    {
                        // The count above is not used; each template configuration is added as an
                        // existing configuration, so no contents are copied.
                        this.AddConfiguration(templateConfig.ConfigurationName, templateConfig.ParentConfigurationName, true, "");
                    }
                }
                else
                    AddConfiguration(DefaultConfigName, "", true, "");
                IsExistingDocument = false;
                return;
            }
            IsExistingDocument = info.GetBoolean("IsExistingDocument");
            if (SerializationHelper.Singleton.Version >= SerializationHelper.FileVersion.Version0010)
                this.SaveAsNewPath = info.GetString("SaveAsNewPath");
            // The branches key off IsExistingDocument and isSaveAsNewDoc, both read above, which
            // is why those two values are written first by GetObjectData.
            if (!IsExistingDocument && !this.IsSaveAsNewDoc)
            {
                configurations = info.GetValue("configurations", typeof(Dictionary<string, Configuration>)) as Dictionary<string, Configuration>;
                this.customProperties = info.GetValue("customProperties", typeof(HashSet<CustomProperty>)) as HashSet<CustomProperty>;
                this.defaultProperties = info.GetValue("defaultProperties", typeof(SWDefaultProperties)) as SWDefaultProperties;
                template = info.GetValue("template", typeof(DocumentTemplate)) as DocumentTemplate;
                if (SerializationHelper.Singleton.Version >= SerializationHelper.FileVersion.Version0005)
                    this.activeConfiguration = info.GetString("activeConfiguration");
                this.parentChildRelationships = info.GetValue("parentChildRelationships", typeof(Dictionary<DocumentNode, Dictionary<string, HashSet<ChildComponent>>>)) as Dictionary<DocumentNode, Dictionary<string, HashSet<ChildComponent>>>;//We only want this relationship if it is a new doc. Otherwise, we are just importing an existing one.
            }
            else 
            {
                if (SerializationHelper.Singleton.Version >= SerializationHelper.FileVersion.Version0002) { this.Name2 = info.GetString("Name2"); }
                this.existingFullPath = info.GetString("existingFullPath");

                this.ExistingChildNodesThatContainChanges = info.GetValue("ExistingChildNodesThatContainChanges", typeof(HashSet<DocumentNode>)) as HashSet<DocumentNode>;
                this.ConfigurationsThatContainChanges = info.GetValue("ConfigurationsThatContainChanges", typeof(HashSet<Configuration>)) as HashSet<Configuration>;
                this.AddedConfigurations = info.GetValue("AddedConfigurations", typeof(HashSet<Configuration>)) as HashSet<Configuration>;
                existingDocumentType = info.GetString("existingDocumentType");
                existingTypeEnum = (DocumentTypeEnum)info.GetValue("existingTypeEnum", typeof(DocumentTypeEnum));
                existingFilename = info.GetString("existingFilename");
                this.existingPropertyChanged = info.GetBoolean("existingPropertyChanged");
                // Properties are present in the stream only when GetObjectData found
                // existingPropertyChanged set, so this test must match the one there.
                if (existingPropertyChanged)
                {
                    this.defaultProperties = info.GetValue("defaultProperties", typeof(SWDefaultProperties)) as SWDefaultProperties;
                    this.customProperties = info.GetValue("customProperties", typeof(HashSet<CustomProperty>)) as HashSet<CustomProperty>;
                }
                if (SerializationHelper.Singleton.Version >= SerializationHelper.FileVersion.Version0003)
                    this.removedChildNodes = info.GetValue("removedChildNodes", typeof(Dictionary<string, List<string>>)) as Dictionary<string, List<string>>;

                // Marks the node as an unloaded stub so LoadExistingDocument imports the file
                // later.
                isExistingLoaded = false;
                isStub = true;
            }
        }

        /// <summary>
        /// Writes the common identity fields first, then either the full model of a new document or
        /// only the session changes of an existing or save-as-new one. Every key here must have a
        /// matching read in the serialization constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("IsExistingDocument", IsExistingDocument);
            info.AddValue("name", name);
            info.AddValue("isRoot", isRoot);
            info.AddValue("isSaveAsNewDoc", isSaveAsNewDoc);
            info.AddValue("SaveAsNewPath", SaveAsNewPath);
            if (!IsExistingDocument && !this.IsSaveAsNewDoc)
            {
                info.AddValue("configurations", configurations);

                info.AddValue("customProperties", customProperties);
                info.AddValue("defaultProperties", defaultProperties);
                info.AddValue("template", template);
                info.AddValue("activeConfiguration", activeConfiguration);
                // Relationships to existing parents are dropped: only new parents are rebuilt from
                // the file, and existing parents get their children from the import.
                Dictionary<DocumentNode, Dictionary<string, HashSet<ChildComponent>>> parentChildRels = new Dictionary<DocumentNode, Dictionary<string, HashSet<ChildComponent>>>();
                foreach (var pair in parentChildRelationships)
                {//We only want this relationship if it is a new doc. Otherwise, we are just importing an existing one.
                    if (!pair.Key.IsExistingDocument)
                    {
                        parentChildRels[pair.Key] = pair.Value;
                    }
                }
                info.AddValue("parentChildRelationships", parentChildRels);
            }
            else
            {
                info.AddValue("Name2", Name2);
                info.AddValue("existingFullPath", existingFullPath);

                info.AddValue("ExistingChildNodesThatContainChanges", ExistingChildNodesThatContainChanges);
                info.AddValue("ConfigurationsThatContainChanges", ConfigurationsThatContainChanges);
                info.AddValue("AddedConfigurations", AddedConfigurations);
                info.AddValue("existingPropertyChanged", existingPropertyChanged);
                if (existingPropertyChanged)
                {
                    info.AddValue("customProperties", customProperties);
                    info.AddValue("defaultProperties", defaultProperties);
                }
                info.AddValue("existingDocumentType", existingDocumentType);
                info.AddValue("existingTypeEnum", existingTypeEnum);
                info.AddValue("existingFilename", existingFilename);
                // removedChildNodes is always written for existing nodes; the reader accepts it
                // only from version 3 on.
                info.AddValue("removedChildNodes", removedChildNodes);
            }
        }

        /// <summary>
        /// Guards RunPostDeserializationProcesses so the work runs once per node even if the method
        /// is reached more than once.
        /// </summary>
        bool postDeserializationProcessesRan;

        /// <summary>
        /// This occurs in order to not slow down the read process.
        /// </summary>
        public void RunPostDeserializationProcesses(SWDocumentImporter importer, AppSettings settings)
        {
            Settings = settings;
            if (postDeserializationProcessesRan)
                return;
            if (IsExistingDocument && isExistingLoaded)
            {
                return;
            }
            if (version0Children != null)
            {
                foreach (KeyValuePair<DocumentNode, int> pair in version0Children)
                {
                    // Each legacy child is added in the template's active configuration and,
                    // through addInOtherConfigs, in every other configuration, with its stored
                    // instance count.
                    AddChildToConfiguration(template.ActiveConfiguration, pair.Key, pair.Key.Template.ActiveConfiguration, false, pair.Value, false, true);
                }
                version0Children.Clear();
                version0Children = null;
            }

            if (!IsExistingDocument && !this.IsSaveAsNewDoc)
            {
                foreach (KeyValuePair<string, Configuration> pair in configurations)
                {
                    pair.Value.RunPostDeserializationProcesses(importer, settings);
                }
            }
            else
            {
                LoadExistingDocument(importer);
            }
            // Example: a file whose active configuration name was removed gets the first
            // configuration in dictionary order as active; a node with no configurations keeps its
            // value.
            if (GetConfiguration(ActiveConfiguration) == null)
            {
                foreach (KeyValuePair<string, Configuration> pair in configurations)
                {
                    ActiveConfiguration = pair.Key;
                    break;
                }
            }
            postDeserializationProcessesRan = true;
        }

        /// <summary>
        /// Thread entry point taking one object array: [0] file name, [1] dispatcher of the UI
        /// thread, [2] completion delegate, and optionally [3] settings. It reads the tree on the
        /// calling thread and then runs the delegate on the dispatcher's thread, blocking until it
        /// returns. A missing settings entry is traced and null is passed on.
        /// </summary>
        public static void ReadDocumentNodeTreeAndThenInvoke(Object args)
        {
            Object[] ardArgs = args as Object[];
            String strFilename = (String)ardArgs[0];
            Dispatcher mainThreadDispatcher = (Dispatcher)ardArgs[1];
            DocumentNodeReadCompleteDelegateType CompleteDelegate = (DocumentNodeReadCompleteDelegateType)ardArgs[2];
            AppSettings settings = null;
            if (ardArgs.Length > 3)
            {
                settings = (AppSettings)ardArgs[3];
            }
            else
            {
                Trace.WriteLine("Arg array not long enough","DocumentNode");
            }
            DocumentNode tree = ReadDocumentNode(strFilename, settings, out String rootConfigName);
            mainThreadDispatcher.Invoke(DispatcherPriority.Normal, CompleteDelegate, tree, rootConfigName);
        }

        /// <summary>
        /// The file holds a SerializationHelper header, then the root configuration name (from
        /// version 1 on), then the root node. If reading the header hits a SerializationException,
        /// it is retried once with a binder that accepts other assembly versions. Returns null when
        /// the header cannot be read.
        /// </summary>
        public static DocumentNode ReadDocumentNode(string filename, AppSettings settings, out String rootConfigName)
        {
            System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Binder = new TreeFileBinder();
            bool headerRead = true;
            System.IO.Stream stream = null;
            rootConfigName = "";
            DocumentNode finalDocumentNode = null;
            SerializationHelper helper = null;
            bool bDeserializationException = false;
            headerRead = DeserializeData(out stream, filename, ref formatter, out helper, ref bDeserializationException);
            if (bDeserializationException)
            {
                formatter.Binder = new AllowAllAssemblyVersionsDeserializationBinder();
                headerRead = DeserializeData(out stream, filename, ref formatter, out helper, ref bDeserializationException);
            }
            if (headerRead)
            {
                if (helper.Version >= SerializationHelper.FileVersion.Version0001)//introduced in version 1 of serialization and created null placeholder in version 0
                    rootConfigName = (string)formatter.Deserialize(stream);

                // Deserializing the root pulls in the whole node graph through the serialization
                // constructors, which read the version from the singleton; the singleton is reset
                // only after this call.
                finalDocumentNode = (DocumentNode)formatter.Deserialize(stream);
                stream.Close();
                SerializationHelper.ResetSingleton();

                // Post-processing starts from the root; the configurations' own post-processing is
                // expected to reach the child nodes.
                finalDocumentNode.RunPostDeserializationProcesses(new SWDocumentImporter(settings), settings);
                // An existing or save-as-new root was read as a stub; the freshly imported tree
                // that absorbed its changes is returned in its place.
                if (finalDocumentNode.IsExistingDocument || finalDocumentNode.IsSaveAsNewDoc)
                {
                    if (finalDocumentNode.CorrespondingLoadedDocument != null)
                    {
                        finalDocumentNode = finalDocumentNode.CorrespondingLoadedDocument;
                    }
                }
            }
            return finalDocumentNode;
        }
        /// <summary>
        /// Opens the file and reads the SerializationHelper header, leaving the stream open and
        /// positioned after it on success. Returns false without a message for a blank name. The
        /// first SerializationException only sets bDeserializationException so the caller can retry
        /// with another binder; any other failure, or a second one, closes the stream and shows an
        /// error box.
        /// </summary>
        private static bool DeserializeData(out System.IO.Stream stream
                                            , string filename
                                            , ref System.Runtime.Serialization.IFormatter formatter
                                            , out SerializationHelper helper
                                            , ref bool bDeserializationException)
        {
            bool retVal = true;
            helper = null;
            stream = null;
            try
            {
                if (String.IsNullOrWhiteSpace(filename))
                    return false;
                stream = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                helper = (SerializationHelper)(formatter.Deserialize(stream));
            }
            catch (Exception ex)
            {
                retVal = false;
                if (stream != null)
                    stream.Close();

                // The type is matched by full name, so subclasses of SerializationException fall
                // into the message-box branch.
                if (ex.GetType().FullName.Equals("System.Runtime.Serialization.SerializationException") && !bDeserializationException)
                {
                    bDeserializationException = true;
                }
                else
                {
                    MessageBox.Show(
                        Application.Current.FindResource("Invalid file.").ToString(),
                        Application.Current.FindResource("Open Assembly Hierarchy").ToString(),
                        MessageBoxButton.OK, MessageBoxImage.Error
                        );
                }
            }
            return retVal;
        }

        internal DocumentNode CorrespondingLoadedDocument
        {
            get { return correspondingLoadedDocument; }
        }
        DocumentNode correspondingLoadedDocument;
        /// <summary>
        /// Replaces a stub with a fresh import of the file at existingFullPath. If the import
        /// throws, this stub is flagged missing and a placeholder node marked as not on disk stands
        /// in. Missing files only get a loading message; otherwise the stub's session changes are
        /// merged into the import and drawings may be imported alongside it. isExistingLoaded is
        /// set at the end so this runs once.
        /// </summary>
        private void LoadExistingDocument(SWDocumentImporter importer)
        {
            if (isExistingLoaded)
                return;
            correspondingLoadedDocument = null;
            try
            {
                correspondingLoadedDocument = importer.GetDocumentTree(existingFullPath);
            }
            catch (Exception)
            {
                isMissingComponent = true;
                correspondingLoadedDocument = new DocumentNode(existingFullPath, false, Settings);
            }
            if (Application.Current == null)//The application should not run in such a way as this is even possible, but we still check for it.
            {
                isExistingLoaded = true;
                return;
            }
            if (correspondingLoadedDocument.isMissingComponent)
            {
                // FindResource returns a format string taking the file name, so the message reads
                // from the application's resources.
                correspondingLoadedDocument.AddLoadingMessage(String.Format(Application.Current.FindResource("Document {0} is either missing or unreadable.").ToString(), Filename));
            }
            else
            {
                correspondingLoadedDocument.IncorporateChangesFromStubNode(this, importer);
                if (Settings.ImportDrawingsWithModels)
                    importer.ImportDrawings(Settings.DrawingFolderLocations, correspondingLoadedDocument);
            }
            isExistingLoaded = true;
        }
        /// <summary>
        /// Adds one configuration that was created in an earlier session to the freshly loaded
        /// document and returns the name it ends up with. The configuration it was copied from is
        /// added first if it is also in the set, so copying always finds its source. A name that
        /// clashes gets " 1", " 2" and so on, skipping names already used by the document or by the
        /// set. Example: the document has Blue and Blue 1 and the set adds Blue, so it becomes Blue
        /// 2 and renamed maps Blue to Blue 2.
        /// </summary>
        private string AddConfigurationFromSet(Configuration configToAdd, HashSet<Configuration> allToAdd, Dictionary<string, string> renamed, HashSet<Configuration> added)
        {//it's a little confusing but renamed is a map from name->renamedName
            // Already added earlier in this pass, possibly through recursion as some other
            // configuration's source; only the final name is returned.
            if (added.Contains(configToAdd))
            {
                if (renamed.ContainsKey(configToAdd.Name))
                    return renamed[configToAdd.Name];
                return configToAdd.Name;
            }

            string copyFromName = configToAdd.CopiedNewConfigurationFrom;
            if (renamed.ContainsKey(copyFromName))
            {
                copyFromName = renamed[copyFromName];
            }
            else
            {
                foreach (Configuration t in allToAdd)
                {
                    if (t.Name == copyFromName && !added.Contains(t))
                        copyFromName = AddConfigurationFromSet(t, allToAdd, renamed, added);
                }
            }
            string configCopyName = configToAdd.Name;
            if (ContainsConfiguration(configToAdd.Name)) //change name cause there is already one by that name
            {
                int configNameExt = 1;
                // configNameExt++ is post-increment, so the first candidate is " 1" and the
                // counter moves on for the next try.
                string tryName = configToAdd.Name + " " + configNameExt++;
                while (true)
                {
                    bool containsTryName = false;

                    if (ContainsConfiguration(tryName))
                    {
                        containsTryName = true;
                    }
                    else
                    {
                        // A candidate is also refused when a configuration still to be added would
                        // want it: for renamed ones their new name is checked, for the rest their
                        // original name.
                        foreach (Configuration t in allToAdd)
                        {
                            if (renamed.ContainsKey(t.Name))
                            {
                                if (renamed[t.Name] == tryName)
                                    containsTryName = true;
                            }
                            else if (tryName == t.Name)
                                containsTryName = true;
                        }
                    }
                    if (!containsTryName)
                        break;
                    tryName = configToAdd.Name + " " + configNameExt++;
                }
                renamed[configToAdd.Name] = tryName;
                configCopyName = tryName;
                AddLoadingMessage(String.Format(Application.Current.FindResource("A configuration that was added in Treehouse, {0}, was added to this document since the last Treehouse session. The configuration created in Treehouse is renamed {1}.").ToString(), configToAdd.Name, tryName));
            }
            // A configuration that had a parent keeps the source as parent; one without a parent
            // stays top-level and only copies the source's contents.
            if (ContainsConfiguration(copyFromName))
            {
                AddConfiguration(configCopyName,
                                (String.IsNullOrEmpty(configToAdd.ParentConfigurationName) ? "" : copyFromName),
                                 false,
                                 copyFromName);
            }
            else
            {
                AddConfiguration(configCopyName,
                                "",//we do not let config w/o parent configs have parents or we will break the depending children system.
                                 false,
                                 ActiveConfiguration);
                AddLoadingMessage(String.Format(Application.Current.FindResource("The configuration {0} that was initially copied from {1} no longer exists. The active configuration has been used instead.").ToString(), configToAdd.Name, copyFromName));
            }
            added.Add(configToAdd);
            return configCopyName;
        }
        /// <summary>
        /// Merges the session changes held by a stub into this freshly imported node for the same
        /// file, compared case-insensitively. Identity flags are copied, edited properties replace
        /// the imported ones, added configurations are recreated, changed configurations are
        /// matched by name, stub children are merged recursively, and children removed in the
        /// earlier session are removed again. The stub's change sets then become this node's own
        /// set objects.
        /// </summary>
        private void IncorporateChangesFromStubNode(DocumentNode stubNode, SWDocumentImporter importer)
        {
            if (stubNode.existingFullPath.ToLowerInvariant() != this.existingFullPath.ToLowerInvariant())
                throw new Exception(Application.Current.FindResource("This is not a valid node.").ToString());
            HashSet<Configuration> addedConfigs = new HashSet<Configuration>();
            var addedRenameMap = new Dictionary<String, String>();
            IsSaveAsNewDoc = stubNode.IsSaveAsNewDoc;
            IsExistingDocument = stubNode.IsExistingDocument;
            this.name = stubNode.name;
            this.isRoot = stubNode.isRoot;
            if (stubNode.existingPropertyChanged)
            {
                this.defaultProperties = stubNode.defaultProperties;
                this.customProperties.Clear();
                foreach (CustomProperty prop in stubNode.customProperties)
                {
                    this.customProperties.Add(prop);
                }
                existingPropertyChanged = true;
            }

            // Passing the whole set lets each call add the configurations it was copied from
            // first.
            foreach (Configuration addedConfig in stubNode.AddedConfigurations)
            {
                AddConfigurationFromSet(addedConfig, stubNode.AddedConfigurations, addedRenameMap, addedConfigs);
            }

            if (stubNode.ConfigurationsThatContainChanges.Count > 0)
            {
                foreach (KeyValuePair<string, Configuration> configPair in configurations)
                {
                    string computedName = configPair.Key;
                    Configuration existingConfig = null;

                    // A name that is a key in the rename map belongs to a configuration already in
                    // the file that clashed with an added one, so it is not matched by name. A
                    // renamed added configuration is mapped back to its name in the stub before
                    // searching; Example: Blue 2 maps back to Blue.
                    if (!addedRenameMap.ContainsKey(computedName))
                    {
                        foreach (var pair in addedRenameMap)
                        {
                            if (pair.Value == computedName)
                            {
                                computedName = pair.Key;
                                break;
                            }
                        }
                        foreach (Configuration c in stubNode.ConfigurationsThatContainChanges)
                        {
                            if (c.Name == computedName)
                            {
                                existingConfig = c;
                                break;
                            }
                        }
                    }
                    // When no name matches, the first entry the set enumerates is used.
                    if (existingConfig == null)
                    {//if we are unable to match any configuration in the stubnodes configurations then just grab whatever is there.
                        var e = stubNode.ConfigurationsThatContainChanges.GetEnumerator();
                        e.MoveNext();
                        existingConfig = (Configuration)e.Current;
                    }
                    configPair.Value.IncorporateChangesFromStub(existingConfig, importer, Settings);
                }
            }

            // Children are matched by exact path here, unlike the lower-cased comparison at the
            // top of this method.
            foreach (DocumentNode stubChild in stubNode.ExistingChildNodesThatContainChanges)
            {
                bool foundChild = false;
                foreach (DocumentNode doc in ConfigurationChildren())
                {
                    if (doc.existingFullPath == stubChild.existingFullPath)
                    {
                        // Skips a child whose stub already produced this very node, since its
                        // changes were merged when it was imported.
                        if (doc != stubChild.correspondingLoadedDocument)//a child added in the tree was read with its changes as its parent's configurations took it in
                            doc.IncorporateChangesFromStubNode(stubChild, importer);
                        foundChild = true;
                        break;
                    }
                }
                if (!foundChild)
                    AddLoadingMessage(String.Format(Application.Current.FindResource("Changes made to a component in a previous session of Treehouse could not be incorporated because {0} was deleted.").ToString(), stubChild.Filename));
            }

            // Matches are gathered first and removed afterwards because removal changes the
            // ChildDocuments collections being enumerated. A child is removed when its path is
            // recorded and one of the recorded configuration names equals its active
            // configuration, ignoring case.
            HashSet<DocumentNode> removedChildren = new HashSet<DocumentNode>();
            foreach (KeyValuePair<string, List<string>> pair in stubNode.removedChildNodes)
            {
                foreach (KeyValuePair<string, Configuration> configPair in configurations)
                {
                    foreach (KeyValuePair<DocumentNode, Dictionary<string, ChildComponent>> childPair in configPair.Value.ChildDocuments)
                    {
                        if (pair.Key == childPair.Key.existingFullPath)
                        {
                            foreach (string childConfig in pair.Value)
                            {
                                if (childConfig.ToLower() == childPair.Key.activeConfiguration.ToLower())
                                {
                                    removedChildren.Add(childPair.Key);
                                }
                            }
                        }
                    }
                }
            }
            foreach (DocumentNode removedChild in removedChildren)
            {
                RemoveChildFromAllConfigs(removedChild.GetConfiguration(removedChild.activeConfiguration));
            }
            // These assignments share the stub's set objects instead of copying them, so later
            // changes on this node update the same sets.
            ExistingChildNodesThatContainChanges = stubNode.ExistingChildNodesThatContainChanges;
            AddedConfigurations = stubNode.AddedConfigurations;
            ConfigurationsThatContainChanges = stubNode.ConfigurationsThatContainChanges;
            removedChildNodes = stubNode.removedChildNodes;
        }

        /// <summary>
        /// Empties the three change sets; removedChildNodes is left as it is.
        /// </summary>
        private void ClearStubNodeChanges()
        {
            ExistingChildNodesThatContainChanges.Clear();
            AddedConfigurations.Clear();
            ConfigurationsThatContainChanges.Clear();
        }

        internal void AddLoadingMessage(String message)
        {
            if (loadingMessages == null)
            {
                loadingMessages = new List<string>();
            }
            LoadingMessages.Add(message);
        }
        /// <summary>
        /// Sets the list back to null, so LoadingMessages returns null until the next message is
        /// added.
        /// </summary>
        public void ClearLoadingMessages()
        {
            loadingMessages?.Clear();
            loadingMessages = null;
        }
        /// <summary>
        /// The filename uniqueness is necessary because when we deserialize we must resolve model references to document instances. The filename is the marker we use.
        /// </summary>
        /// <param name="node"></param>
        private static void AddUniqueFilenameFromNode(DocumentNode node)
        {
            if (UniqueFilenames.ContainsKey(node.Filename.ToLower()))
            {
                throw new ApplicationException(Application.Current.FindResource("Cannot repeat a filename.").ToString());
            }
            UniqueFilenames.Add(node.Filename.ToLower(), node);
        }
        /// <summary>
        /// Very useful function if you want to clear out the references to all the nodes. TAke it from me, don't mess with trying to 
        /// deal with removing unique filenames with nodes when a file is saved as new for instance, you'll never get it to work. Just clear out
        /// all the references and rebuild.
        /// </summary>
        public static void ClearUniqueFilenames()
        {
            UniqueFilenames.Clear();
            ExistingDocuments.Clear();
        }
        /// <summary>
        /// Throws when the node's current Filename is not registered or is registered to another
        /// node, which is why Name removes the entry before changing the name.
        /// </summary>
        private static void RemoveUniqueFilenameWithNode(DocumentNode node)
        {
            if (!UniqueFilenames.ContainsKey(node.Filename.ToLower()))
            {
                throw new ApplicationException(Application.Current.FindResource("Unique filename does not exist.").ToString());
            }
            if (UniqueFilenames[node.Filename.ToLower()] != node)
            {
                throw new ApplicationException(Application.Current.FindResource("Filename does not belong to this node.").ToString());
            }
            UniqueFilenames.Remove(node.Filename.ToLower());
        }
        public static bool FilenameIsUnique(string filename)
        {
            return !UniqueFilenames.ContainsKey(filename.ToLower());
        }
        /// <summary>
        /// Returns the node registered under the name, matched without regard to case, or null.
        /// </summary>
        public static DocumentNode DocumentNodeWithFilename(string filename)
        {
            if (!UniqueFilenames.ContainsKey(filename.ToLower()))
                return null;
            return UniqueFilenames[filename.ToLower()];
        }
        /// <summary>
        /// Bare node without template or configurations, named "node" plus its id.
        /// </summary>
        public DocumentNode(AppSettings settings)
        {
            Settings = settings;
            Template = null;
            id = nodeCount++;
            name = "node" + id;
        }

        /// <summary>
        /// New document built from a template: it copies the template's document properties and
        /// creates each template configuration with its own copied properties. The template
        /// configuration flagged active becomes active. Only a root registers its file name here;
        /// other nodes register when they are connected to a root.
        /// </summary>
        public DocumentNode(DocumentTemplate tmplate, bool isRoot, AppSettings settings)
        {
            Settings = settings;

            this.isRoot = isRoot;
            if (isRoot)
            {
                this.root = this;
            }
            IsExistingDocument = false;
            Template = tmplate;

            // NextUniqueName is read once per node so the template can hand out a different name
            // each time.
            name = Template.NextUniqueName;
            foreach (CustomProperty prop in tmplate.MyCustomProperties)
            {
                this.customProperties.Add(prop.Copy());
            }
            this.defaultProperties = new SWDefaultProperties(tmplate.DefaultProperties);

            foreach (TemplateConfiguration templateConfig in Template.TemplateConfigurations)
            {
                Configuration config = AddConfiguration(templateConfig.ConfigurationName, templateConfig.ParentConfigurationName, true, "");

                foreach (CustomProperty prop in templateConfig.CustomProperties)
                {
                    config.CustomProperties.Add(prop.Copy());
                }
                if (templateConfig.IsActive)
                {
                    activeConfiguration = templateConfig.ConfigurationName;
                }
            }

            id = nodeCount++;
            if (isRoot)
                AddUniqueFilenameFromNode(this);
            isMissingComponent = false;
        }
        public DocumentNode(DocumentTemplate tmplate, AppSettings settings)
            : this(tmplate, false, settings)
        {
        }


        /// <summary>
        /// Existing component known only by name, type and one configuration. The name is the file
        /// name without extension, or the raw text when the path helper rejects it with an
        /// ArgumentException. existingFullPath stays empty.
        /// </summary>
        public DocumentNode(string componentName, string configName, DocumentTypeEnum docType, AppSettings settings)
        {
            Settings = settings;

            Template = null;
            id = nodeCount++;
            existingTypeEnum = docType;
            existingDocumentType = DocumentTypes.GetTypeForEnum(docType);
            try
            {
                name = Path.GetFileNameWithoutExtension(componentName);
            }
            catch (ArgumentException)
            {
                name = componentName;
            }
            existingFilename = componentName;
            isMissingComponent = false;
            AddConfiguration(configName, "", true, "");
            activeConfiguration = configName;
            IsExistingDocument = true;
            isMissingComponent = false;
        }

        /// <summary>
        /// Same as the constructor above, except the whole component name is kept as the node name
        /// and the configuration is Default.
        /// </summary>
        public DocumentNode(string componentName, DocumentTypeEnum docType, AppSettings settings)
        {
            Settings = settings;

            Template = null;
            id = nodeCount++;
            existingTypeEnum = docType;
            existingDocumentType = DocumentTypes.GetTypeForEnum(docType);

            name = componentName;
            existingFilename = componentName;
            isMissingComponent = false;
            AddConfiguration(DefaultConfigName, "", true, "");
            activeConfiguration = DefaultConfigName;
            IsExistingDocument = true;
            isMissingComponent = false;
        }

        public DocumentNode(string existingFullPath, AppSettings settings)
            : this(existingFullPath, true, false, settings)
        {

        }
        public DocumentNode(string existingFullPath, bool fileIsOnDisk, AppSettings settings)
            : this(existingFullPath, fileIsOnDisk, false, settings)
        {

        }

        
        /// <summary>
        /// This function allows a node to be instantiated from an existing node that represents the doc it is named after. 
        /// This is necessary when the model time optimizer deletes a node and has to add it back because the document is referenced
        /// by a different configuration in the assembly's tree. Before that point,this node is not a fully realized node and created
        /// with the idea that it would represent the same doc as another node.
        /// </summary>
        /// <param name="fileIsOnDisk">This variable is used to indicate that the filename does not correspond to a valid file path - it is to indicate that the node has been moved and that the actual file is not on disk. The view displays this differently to the user.</param>
        /// <param name="isDummy">If this parameter is set to true, suppress the addition of the default configuration to the node. The reason for this is that it creates it's own dummy confighurations when there are no real ones.</param>
        private void InitializeExisting(String existingFullPath, bool fileIsOnDisk, bool isDummy)
        {
            Template = null;
            IsExistingDocument = true;
            // Goes through the Name setter, so a node already registered as a root, child or
            // save-as-new document has its unique-name entry refreshed.
            Name = System.IO.Path.GetFileNameWithoutExtension(existingFullPath);
            switch (System.IO.Path.GetExtension(existingFullPath).ToLowerInvariant())
            {
                case ".prt":
                case ".sldprt":
                    existingDocumentType = "part";
                    break;
                case ".drw":
                case ".slddrw":
                    existingDocumentType = "drawing";
                    break;
                case ".asm":
                case ".sldasm":
                    existingDocumentType = "assembly";
                    break;
                default:
                    existingDocumentType = "attachment";
                    break;
            }
            existingTypeEnum = DocumentTypes.GetEnumForType(existingDocumentType);
            existingFilename = System.IO.Path.GetFileName(existingFullPath);
            this.existingFullPath = existingFullPath;
            this.SaveAsNewPath = System.IO.Path.GetDirectoryName(existingFullPath);
            isMissingComponent = !fileIsOnDisk;
            //add default configuration if it is a model document that does not already have one. This can occur in two cases: 1. We store a stub node with new configurations and options to later be incorporated, or 2. One of the nodes has had its solidworks file moved and so we didn't attempt to open it.
            if (isMissingComponent || IsDrawing)
            {//attachments always have a configuration list with default (and were serialized out before activeConfig existed), otherwise we change drawings, we wouldn't have prompted about package the files.
                // The empty catch discards any failure while adding Default, such as the
                // configuration already existing.
                try
                {
                    AddConfiguration(DefaultConfigName, "", true, "");
                    this.activeConfiguration = DefaultConfigName;
                }
                catch { }
            }
            // Fresh change sets make this node take part in change tracking as an existing
            // document.
            ExistingChildNodesThatContainChanges = new HashSet<DocumentNode>();
            ConfigurationsThatContainChanges = new HashSet<Configuration>();
            AddedConfigurations = new HashSet<Configuration>();
            this.activeConfiguration = DefaultConfigName;
        }

        public DocumentNode(String existingFullPath,bool fileIsOnDisk, bool isDummy, AppSettings settings)
        {
            Settings = settings;

            id = nodeCount++;
            InitializeExisting(existingFullPath, fileIsOnDisk, isDummy);
        }

        bool solidified;
        /// <summary>
        /// Commits session edits once per pass, until ResetSolidificationStatus runs. A template
        /// node that was just exported is turned into an existing node for exportedPath plus its
        /// Filename, so exportedPath must end with a separator. Each configuration is then
        /// solidified, and an existing node forgets its property and added-configuration changes.
        /// Returns true when anything changed, which also marks the node as needing a save.
        /// </summary>
        public bool SolidifyNode(String exportedPath, bool cameFromExisting)
        {
            if (solidified)
                return false;
            solidified = true;
            bool nodeChanged = false;
            if (cameFromExisting && !IsExistingDocument)
            {//After SWExport exports a model, the model is reloaded in a new node. We setup that node to mirror the exported node.
                String filename = this.Filename;
                // The template's active configuration is kept before InitializeExisting resets it
                // to Default, then put back.
                String activeConfig = template.ActiveConfiguration;
                InitializeExisting(exportedPath + filename, true, false);
                this.activeConfiguration = activeConfig;
                if (ExistingStatusChanged != null)
                    ExistingStatusChanged(this, EventArgs.Empty);
                nodeChanged = true;
            }
            foreach (var pair in configurations)
            {
                // The call comes first in the expression, so every configuration is solidified
                // even after an earlier one reported a change.
                nodeChanged = pair.Value.SolidifyConfiguration(this.IsExistingDocument) || nodeChanged;
            }
            if (IsExistingDocument)
            {
                existingPropertyChanged = false;
                if (AddedConfigurations != null && AddedConfigurations.Count > 0)
                {
                    AddedConfigurations.Clear();
                    nodeChanged = true;
                    NotifiyParentsThatNoChangeExists();
                }
            }
            if (nodeChanged)
                this.ChangedSinceSave = true;
            return nodeChanged;
        }

        public void ResetSolidificationStatus()
        {
            solidified = false;
            foreach (DocumentNode child in ConfigurationChildren())
            {
                child.ResetSolidificationStatus();
            }
        }

        /// <summary>
        /// Looks up by file name only, lower-cased and without folder, returning null when no node
        /// is registered.
        /// </summary>
        public static DocumentNode GetExistingDocument(String existingFullPath)
        {
            String existingFilename = Path.GetFileName(existingFullPath).ToLowerInvariant();
            DocumentNode foundNode = null;

            bool found = ExistingDocuments.TryGetValue(existingFilename, out foundNode);

            return foundNode;
        }

        /// <summary>
        /// Exceptions thrown by PropertyChanged handlers are swallowed so a faulty binding cannot
        /// break the model update that raised the event.
        /// </summary>
        public void Notify(string propName)
        {
            try
            {// If the UI binding's are not correct this will blow up internally.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
                }
            }
            catch
            {
            }
        }

        public bool HasParents
        {
            get
            {
                return (parentChildRelationships.Count > 0);
            }
        }
        public IEnumerable Parents()
        {
            foreach (KeyValuePair<DocumentNode, Dictionary<string, HashSet<ChildComponent>>> parentPair in parentChildRelationships)
            {
                yield return parentPair.Key;
            }
        }
        /// <summary>
        /// Returns the reference to the parentChildRelationships structure. 
        /// It represents which configurations of a node's parents reference each
        /// child instance of the node.
        /// </summary>
        public Dictionary<DocumentNode, Dictionary<string, HashSet<ChildComponent>>> ParentChildRelationships
        {
            get
            {
                return this.parentChildRelationships;
            }
        }
        /// <summary>
        /// Takes in a parent node and its current configuration as well as
        /// a reference to a child node and properties describing it's suppression.
        /// Creates a parentChildRelationship.
        /// </summary>
        /// <param name="myParent"></param>
        /// <param name="myComponent"></param>
        public void AddParentChildRelationship(Configuration myParent, ChildComponent myComponent)
        {
            if (myComponent.Document != this)
            {
                throw new Exception(Application.Current.FindResource("Cannot add a parent child relationship to for a component which is not an instance of the child document.").ToString());
            }

            Dictionary<string, HashSet<ChildComponent>> parentConfigs;
            if (parentChildRelationships.TryGetValue(myParent.Document, out parentConfigs))
            {
                HashSet<ChildComponent> child;
                if (parentConfigs.TryGetValue(myParent.Name, out child))
                {
                    if (child.Contains(myComponent))
                        throw new Exception(Application.Current.FindResource("There is already a parent/child relationship for these configurations.").ToString());
                    child.Add(myComponent);
                }
                else
                {
                    child = new HashSet<ChildComponent>();
                    child.Add(myComponent);
                    parentConfigs.Add(myParent.Name, child);
                }
            }
            else
            {
                HashSet<ChildComponent> child = new HashSet<ChildComponent>();
                child.Add(myComponent);
                parentConfigs = new Dictionary<string, HashSet<ChildComponent>>();
                parentConfigs[myParent.Name] = child;
                parentChildRelationships[myParent.Document] = parentConfigs;
            }
            //fix side effects
            if (!this.IsConnectedToRoot && myParent.Document.IsConnectedToRoot)
            {
                this.SetConnectedToRoot(myParent.Document.Root);
            }
        }
        
        
        /// <summary>
        /// Reverses the creation of a parent/child relationship.
        /// </summary>
        /// <param name="myParent"></param>
        /// <param name="myComponent"></param>
        public void RemoveParentChildRelationship(Configuration myParent, ChildComponent myComponent)
        {
            Dictionary<string, HashSet<ChildComponent>> parentConfigs;
            if (!parentChildRelationships.TryGetValue(myParent.Document, out parentConfigs))
            {
                throw new Exception(Application.Current.FindResource("Cannot save as a parent of this document.").ToString());
            }
            HashSet<ChildComponent> child;
            if (!parentConfigs.TryGetValue(myParent.Name, out child))
            {
                throw new Exception(Application.Current.FindResource("Configuration is not a parent of this document.").ToString());
            }
            if (!child.Remove(myComponent))
            {
                throw new Exception(Application.Current.FindResource("Configuration does not reference this configuration / suppression of this document.").ToString());
            }
            if (child.Count == 0)
            {
                parentConfigs.Remove(myParent.Name);
            }
            if (parentConfigs.Count == 0)
            {
                parentChildRelationships.Remove(myParent.Document);
            }
            if (parentChildRelationships.Count == 0)
            {//fix side effect
                this.SetDisconnectedFromRoot();
            }
        }
        /// <summary>
        /// Counts parent configurations, not components. Example: one parent whose Default and Blue
        /// configurations both use this node gives 2, however many instances each holds.
        /// </summary>
        public int ParentCount
        {
            get
            {
                int count = 0;
                foreach (KeyValuePair<DocumentNode, Dictionary<string, HashSet<ChildComponent>>> parentPair in parentChildRelationships)
                {
                    foreach (KeyValuePair<string, HashSet<ChildComponent>> configPair in parentPair.Value)
                    {
                        ++count;
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// The state is sampled before the add; only a change from no changes to changes is
        /// reported upward, and each parent repeats the same check, so news climbs only as far as
        /// status actually changes. Nodes without change sets ignore the call.
        /// </summary>
        private void AddExistingChildThatContainsChange(DocumentNode child)
        {
            if (ExistingChildNodesThatContainChanges == null)
                return;
            bool thisOrChild = ThisExistingNodeOrChildContainsChanges;
            ExistingChildNodesThatContainChanges.Add(child);
            if (!thisOrChild)
                this.NotifiyParentsThatChangeExists();
        }
        /// <summary>
        /// Mirror of AddExistingChildThatContainsChange: parents hear only when the last change
        /// under this node disappears.
        /// </summary>
        private void RemoveExistingChildThatContainsChange(DocumentNode child)
        {
            if (ExistingChildNodesThatContainChanges == null)
                return;
            bool thisOrChild = ThisExistingNodeOrChildContainsChanges;
            ExistingChildNodesThatContainChanges.Remove(child);
            if (thisOrChild && !ThisExistingNodeOrChildContainsChanges)
                NotifiyParentsThatNoChangeExists();

        }
        private void NotifiyParentsThatChangeExists()
        {
            foreach (DocumentNode parent in Parents())
            {
                parent.AddExistingChildThatContainsChange(this);
            }
        }
        private void NotifiyParentsThatNoChangeExists()
        {
            foreach (DocumentNode parent in Parents())
            {
                parent.RemoveExistingChildThatContainsChange(this);
            }
        }
        public bool ExistingPropertyChanged
        {
            get { return existingPropertyChanged; }
            // Has effect only on existing or save-as-new nodes, and only when the value changes.
            // Parents are told when this flips the node's overall changed state.
            set
            {
                if (IsExistingDocument || IsSaveAsNewDoc)
                {
                    if (existingPropertyChanged != value)//will only save out properties for changed configurations. Should make debugging and modifying serialization files easier.
                    {
                        bool thisOrChild = ThisExistingNodeOrChildContainsChanges;
                        existingPropertyChanged = value;
                        if (existingPropertyChanged)
                        {
                            if (!thisOrChild)
                                NotifiyParentsThatChangeExists();
                        }
                        else
                        {
                            if (thisOrChild && !ThisExistingNodeOrChildContainsChanges)
                                NotifiyParentsThatNoChangeExists();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Records an edited configuration of an existing document and tells parents on the first
        /// change under this node; ignored when the set is null.
        /// </summary>
        public void AddConfigurationThatContainsChange(Configuration c)
        {
            if (ConfigurationsThatContainChanges == null)
                return;
            bool thisOrChild = ThisExistingNodeOrChildContainsChanges;
            ConfigurationsThatContainChanges.Add(c);
            if (!thisOrChild)
                this.NotifiyParentsThatChangeExists();
        }
        internal void RemoveConfigurationThatContainsChange(Configuration c)
        {
            if (ConfigurationsThatContainChanges == null)
                return;
            bool thisOrChild = this.ThisExistingNodeOrChildContainsChanges;
            ConfigurationsThatContainChanges.Remove(c);
            if (thisOrChild && !ThisExistingNodeOrChildContainsChanges)
                NotifiyParentsThatNoChangeExists();
        }

        /// <summary>
        /// Creates and registers a configuration and links parent and child configurations both
        /// ways, whichever is added first. A new configuration (isExisting false) copies its parent
        /// configuration, or the one named by copyFromExistingConfig when it has no parent, and
        /// throws if that source is missing. For an existing document a new configuration is also
        /// recorded as added. A duplicate name throws before anything is stored.
        /// </summary>
        public Configuration AddConfiguration(string configName, string parentConfigName, bool isExisting, string copyFromExistingConfig, bool isSpeedPak = false)
        {
            Configuration config = new Configuration(this, configName, parentConfigName, isExisting, isSpeedPak);
            if (configurations.ContainsKey(configName))
            {
                throw new Exception(Application.Current.FindResource("Configuration already exists.").ToString());
            }
            // Writes to the dictionary happen under its lock so code that locks the same
            // dictionary sees a consistent set.
            lock (configurations)
            {//Use dictionary locking so that the speedpak can be refreshed at the same time as being used.
                configurations[configName] = config;
                //reorder configurations if necessary
                foreach (var configPair in configurations)
                {
                    if (parentConfigName == configPair.Key)
                    {
                        configPair.Value.AddChildConfiguration(config);
                    }
                    else if (configPair.Value.ParentConfigurationName == configName)
                    {
                        config.AddChildConfiguration(configPair.Value);
                    }
                }
            }
            if (!isExisting)
            {
                if (config.ParentConfiguration != null)
                {
                    config.CopyContentsOfConfiguration(config.ParentConfiguration);
                }
                else
                {
                    Configuration copyFromConfig;
                    if (configurations.TryGetValue(copyFromExistingConfig, out copyFromConfig))
                    {
                        config.CopyContentsOfConfiguration(copyFromConfig);
                    }
                    else throw new Exception(Application.Current.FindResource("Cannot retrieve active configuration.").ToString());
                }
            }
            if (ConfigurationAdded != null)
            {
                ConfigurationAdded(this, EventArgs.Empty);
            }
            // Only configurations created in the session on an existing document count as added;
            // ones read from the file pass isExisting true.
            if (!isExisting && IsExistingDocument)
            {
                bool thisOrChild = ThisExistingNodeOrChildContainsChanges;
                if (AddedConfigurations != null)
                    AddedConfigurations.Add(config);
                if (!thisOrChild)
                    NotifiyParentsThatChangeExists();
            }
            this.ChangedSinceSave = true;
            return config;
        }
        /// <summary>
        /// Detaches the name from every configuration's child-configuration list before removing
        /// it; an unknown name removes nothing but still marks the node changed.
        /// </summary>
        public void RemoveConfiguration(string configurationName)
        {
            foreach (var pair in configurations)
            {
                pair.Value.RemoveChildConfiguration(configurationName);
            }
            configurations.Remove(configurationName);
            this.ChangedSinceSave = true;
        }
        /// <summary>
        /// Returns null for an unknown name, except that a missing component falls back to its
        /// Default configuration.
        /// </summary>
        public Configuration GetConfiguration(string configName)
        {
            Configuration ret;
            if (!configurations.TryGetValue(configName, out ret) && IsMissingComponent) //only return the first configuration if it's a missing component
            {
                configurations.TryGetValue(DefaultConfigName, out ret);
            }
            return ret;
        }
        public bool ContainsConfiguration(string configName)
        {
            return configurations.ContainsKey(configName);
        }
        /// <summary>
        /// Adds instances of a child to one configuration and, when asked, to every other one as
        /// well, because configurations must hold the same children. Drawings are only ever added
        /// to the named configuration. Throws when there are no configurations or the name is
        /// unknown.
        /// </summary>
        public void AddChildToConfiguration(string configName, DocumentNode child, string childConfig, bool isSuppressed, long instanceCount, bool isExistingComponent, bool addInOtherConfigs)
        {
            if (configurations.Count == 0)
                throw new Exception(Application.Current.FindResource("No configurations to add children to.").ToString());
            Configuration config = null;
            if (!configurations.TryGetValue(configName, out config))
            {
                throw new Exception(Application.Current.FindResource("Could not find configuration to add children to.").ToString());
            }
            config.AddChild(child, childConfig, isSuppressed, instanceCount, isExistingComponent);

            if (addInOtherConfigs && !child.IsDrawing)
            {
                foreach (var pair in configurations)
                {
                    if (pair.Key == configName)
                        continue;
                    pair.Value.AddChild(child, childConfig, isSuppressed, instanceCount, isExistingComponent);
                }
            }
            this.ChangedSinceSave = true;
        }

        /// <summary>
        /// Moves the instance count to the target by the difference. Example: the current count is
        /// 3, so a target of 5 adds 2 and a target of 1 decrements by 2; an equal target changes
        /// nothing but still marks the node changed.
        /// </summary>
        public void SetChildInstanceCountForConfiguration(string configName, Configuration childConfig, long instanceCount, bool setInOtherConfigs)
        {
            Configuration config = null;
            if (!configurations.TryGetValue(configName, out config))
            {
                throw new Exception(Application.Current.FindResource("Cannot find configuration to alter.").ToString());
            }
            long currentCount = config.GetInstanceCountOfConfiguration(childConfig);
            if (instanceCount < currentCount)
            {
                this.DecrementChildInstanceCountForConfiguration(configName, childConfig, currentCount - instanceCount, setInOtherConfigs);
            }
            else if (instanceCount > currentCount)
            {
                this.AddChildToConfiguration(configName, childConfig.Document, childConfig.Name, false, instanceCount - currentCount, false, setInOtherConfigs);
            }
            this.ChangedSinceSave = true;
        }

        /// <summary>
        /// Removes as many instances as every configuration allows and suppresses the rest.
        /// Example: decrementBy 3 with 1 removable removes 1 and suppresses 2 in each
        /// configuration, then tidies suppressed instances across configurations. For drawings only
        /// the named configuration is changed.
        /// </summary>
        public void DecrementChildInstanceCountForConfiguration(string configName, Configuration childConfig, long decrementBy, bool decrementInOtherConfigs)
        {//if a drawing, then do not decrement children, since they cannot be suppressed.
            Configuration config = null;
            if (!configurations.TryGetValue(configName, out config))
            {
                throw new Exception(Application.Current.FindResource("Cannot find configuration to alter.").ToString());
            }
            long numInstancesThatCanBeRemoved = Math.Min(GetNumberOfChildInstancesThatCanBeRemovedForConfiguration(configName, childConfig), decrementBy);
            Dictionary<string, ChildComponent> cIcount = config.GetChildComponent(childConfig.Document, childConfig.Name);
            long count = decrementBy - numInstancesThatCanBeRemoved;
            config.DecrementChild(childConfig.Document, childConfig.Name, numInstancesThatCanBeRemoved);

            if (count > 0)
            {
                config.IncrementSuppressionCountOfChild(childConfig.Document, childConfig.Name, count, false);
            }
            if (decrementInOtherConfigs && !childConfig.Document.IsDrawing)
            {
                foreach (var pair in configurations)
                {
                    if (pair.Key == configName)
                        continue;
                    pair.Value.DecrementChild(childConfig.Document, childConfig.Name, numInstancesThatCanBeRemoved);
                    pair.Value.IncrementSuppressionCountOfChild(childConfig.Document, childConfig.Name, count, false);
                }
            }
            if (count > 0)
            {
                this.CleanUpSuppressedInstanceForDocumentAcrossConfigurations(childConfig.Document);
            }
            this.ChangedSinceSave = true;
        }

        /// <summary>
        /// Removes the child document, in all its configurations, from every configuration of this
        /// node. For children read from disk, shown by a null template, the child path and
        /// configuration name are recorded so a later session can repeat the removal. The recording
        /// sits inside the loop, so the name is appended once per configuration of this node.
        /// </summary>
        public void RemoveChildFromAllConfigs(Configuration childConfig)
        {
            foreach (var pair in configurations)
            {
                pair.Value.RemoveChildWithAllConfigurations(childConfig.Document);
                if (childConfig.Document.template == null)
                {//This way we know which children were removed in the current session. This allows us to incorporate removals of existing documents. null template means document came from disk.
                    List<string> existingChildConfigs = new List<string>();
                    if (removedChildNodes.TryGetValue(childConfig.Document.existingFullPath, out existingChildConfigs))
                        existingChildConfigs.Add(childConfig.Name);
                    else
                    {
                        List<string> childConfigs = new List<string>();
                        childConfigs.Add(childConfig.Name);
                        removedChildNodes.Add(childConfig.Document.existingFullPath, childConfigs);

                    }
                }
            }
        }


        /// <summary>
        /// Gives a configuration's position in a depth-first walk of the configuration trees,
        /// top-level configurations taken in dictionary order. The stack visits the last pushed
        /// child first. Example: A with children B then C gives A=0, C=1, B=2. Returns
        /// Int32.MaxValue for an unknown name.
        /// </summary>
        public int GetOrderOfConfig(string configName)
        {
            int count = 0;
            foreach (Configuration parentConfig in this.Configurations())
            {
                if (parentConfig.ParentConfiguration == null)
                {//Node Type Configuration - root of a configuration tree;
                    Stack<Configuration> configStack = new Stack<Configuration>();
                    configStack.Push(parentConfig);
                    while (configStack.Count > 0)
                    {//Depth first search
                        var config = configStack.Pop();
                        if (config.Name == configName)
                            return count;
                        ++count;
                        foreach (Configuration child in config.ChildConfigurations)
                        {
                            configStack.Push(child);
                        }
                    }
                }
            }
            return Int32.MaxValue;
        }
        /// <summary>
        /// For a drawing only the named configuration limits the answer, because drawings cannot be
        /// suppressed. For other documents the answer is the smallest removable count over all
        /// configurations, since removal must happen in every configuration. Throws when the name
        /// is unknown.
        /// </summary>
        public long GetNumberOfChildInstancesThatCanBeRemovedForConfiguration(string configName, Configuration childConfig)
        {
            if (childConfig.Document.IsDrawing)
            {//This is because you cannot suppress a drawing, so swdoc export just ignores the suppressed count. So therefore, all drawingdocument instances can be completely removed.
                Configuration config = null;
                if (!configurations.TryGetValue(configName, out config))
                {
                    throw new Exception(Application.Current.FindResource("Cannot find configuration to query.").ToString());
                }
                return config.GetNumberOfChildInstancesThatCanBeRemoved(childConfig.Document, childConfig.Name);
            }
            long retVal = Int64.MaxValue;
            bool foundConfig = false;
            foreach (var pair in configurations)
            {
                if (pair.Key == configName) foundConfig = true;
                retVal = Math.Min(retVal, pair.Value.GetNumberOfChildInstancesThatCanBeRemoved(childConfig.Document, childConfig.Name));
            }
            if (!foundConfig)
                throw new Exception(Application.Current.FindResource("Cannot find configuration to query for removal count.").ToString());
            return retVal;
        }

        /// <summary>
        /// Answers from the first configuration in enumeration order alone; false when there are
        /// none.
        /// </summary>
        internal bool DoConfigurationsContainNewInstancesOfDocument(DocumentNode child)
        {
            foreach (var pair in configurations)
            {
                return pair.Value.ContainsNewInstancesOfDocument(child);
            }
            return false;
        }

        /// <summary>
        /// Takes the smallest number of newly suppressed instances of the child found in any
        /// configuration and removes that many from every configuration, so all configurations stay
        /// in step. Nothing happens if any configuration has none.
        /// </summary>
        internal void CleanUpSuppressedInstanceForDocumentAcrossConfigurations(DocumentNode childNode)
        {//here we replace contiguous suppressed instances of a child config with actual child instances
            long minNumberOfNewSuppressedInstanceAvailableToRemove = Int64.MaxValue;
            foreach (var configPair in configurations)
            {
                minNumberOfNewSuppressedInstanceAvailableToRemove = Math.Min(minNumberOfNewSuppressedInstanceAvailableToRemove, configPair.Value.GetNumberOfNewSuppressedInstancesOfDocument(childNode));
            }
            if (minNumberOfNewSuppressedInstanceAvailableToRemove > 0)
            {
                foreach (var configPair in configurations)
                {
                    configPair.Value.RemoveSomeRedundantSuppressedComponents(childNode,minNumberOfNewSuppressedInstanceAvailableToRemove);
                }
            }
        }

        /// <summary>
        /// This function is used in the case when you try to update a document that already contains you documents in a package and go workflow.
        /// </summary>
        internal DocumentNode FindExternalReferenceWithNameAndType(string name, DocumentTypeEnum type)
        {
            foreach (DocumentNode model in ModelReferences)
            {
                if (model.Name.ToLowerInvariant() == name.ToLowerInvariant() && type == (model.DocumentTypeEnum))
                {
                    return model;
                }

            }
            return null;
        }
        /// <summary>
        /// True when this node is a root, or a parent of it leads to one; nodes without a root
        /// reference answer false at once.
        /// </summary>
        private bool IsThereAPathToRoot
        {
            get
            {
                if (!IsConnectedToRoot)
                    return false;
                else if (isRoot)
                    return true;
                else
                {
                    foreach (var pair in parentChildRelationships)
                    {
                        if (pair.Key.IsThereAPathToRoot)
                            return true;
                    }
                    return false;
                }
            }
        }
        public bool IsConnectedToRoot
        {
            get
            {
                return (root != null);
            }
        }
        DocumentNode root;
        public String NodePath { get; set; }//Overridden by GenerateInstanceTree.BuildInstanceTree
        /// <summary>
        /// Disconnects only when no other parent still leads to a root. It unregisters the file
        /// name, and for existing documents the file entry too, unless the node is a missing
        /// component, which never registered. root is cleared before the children are visited, so
        /// their own path checks no longer pass through this node.
        /// </summary>
        public void SetDisconnectedFromRoot()
        {
            if (root == null || IsThereAPathToRoot)
                return;

            if (!IsMissingComponent)
            {
                RemoveUniqueFilenameWithNode(this);
                if (IsExistingDocument)
                {
                    DocumentNode d;
                    ExistingDocuments.TryRemove(existingFilename.ToLowerInvariant(), out d);
                }
            }
            root = null;
            foreach (DocumentNode child in ConfigurationChildren())
            {
                child.SetDisconnectedFromRoot();
            }
        }
        /// <summary>
        /// Connects a node without a root and its subtree to newRoot, registering names on the way.
        /// A clashing name throws except for drawings. Existing non-drawings must be the only node
        /// for their file, while drawings are added only if the file is free. Any exception is only
        /// traced, and since it happens before root is set, that node and its children stay
        /// disconnected. Reconnecting to the same root does nothing.
        /// </summary>
        public void SetConnectedToRoot(DocumentNode newRoot)
        {
            try
            {
                if (root == null)
                {
                    if (!IsMissingComponent)
                    {
                        if (FilenameIsUnique(Filename))
                        {
                            AddUniqueFilenameFromNode(this);
                        }
                        else if (DocumentNodeWithFilename(Filename) != this)
                        {
                            if(!IsDrawing)//We ignore this for drawings at present - it occurs for some PDM loads with new drawings.
                                throw new Exception(System.String.Format(Application.Current.FindResource("There is already a document named {0} in the assembly tree.").ToString(), Filename));
                        }
                        if (IsExistingDocument)
                        {
                            if (IsDrawing)//Drawings do not have a unique reference in existing documents.
                            {
                                ExistingDocuments.TryAdd(existingFilename.ToLowerInvariant(), this);
                            }
                            else
                            {
                                DocumentNode retreived;
                                if (ExistingDocuments.TryGetValue(existingFilename.ToLowerInvariant(), out retreived))
                                {
                                    if (retreived != this)
                                    {
                                        throw new Exception(String.Format(Application.Current.FindResource("Two different nodes reference the same existing file: {0}.").ToString(), existingFilename));
                                    }
                                }
                                else ExistingDocuments.TryAdd(existingFilename.ToLowerInvariant(), this);
                            }
                        }
                    }
                    root = newRoot;
                    foreach (DocumentNode child in ConfigurationChildren())
                    {
                        child.SetConnectedToRoot(newRoot);
                    }
                }
                else if (root != newRoot)
                {
                    throw new Exception(Application.Current.FindResource("An attempt was made to give a node two different top level assemblies.").ToString());
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Re-registers this node and its subtree after ClearUniqueFilenames. A name held by
        /// another node throws, while one held by this node is skipped.
        /// </summary>
        public void PopulateUniqueFilenames()
        {
            if (FilenameIsUnique(Filename))
            {
                AddUniqueFilenameFromNode(this);
            }
            else if (DocumentNodeWithFilename(Filename) != this)
            {
                throw new Exception(Application.Current.FindResource("There is a discrepancy in naming.").ToString());
            }

            foreach (DocumentNode child in ConfigurationChildren())
            {
                child.PopulateUniqueFilenames();
            }
        }
        /// <summary>
        /// Stops at nodes that are not marked written, so their subtrees are not visited.
        /// </summary>
        public void ResetWrittenStatus()
        {
            if (!HasBeenWritten)
                return;
            HasBeenWritten = false;
            foreach (DocumentNode child in ConfigurationChildren())
            {
                child.ResetWrittenStatus();
            }
        }
        /// <summary>
        /// Resets every node reachable through ConfigurationChildren, with no early stop.
        /// </summary>
        public void ResetOverwriteAction()
        {
            OverwriteAction = OverwriteActionType.Unknown;
            foreach (DocumentNode child in ConfigurationChildren())
            {
                child.ResetOverwriteAction();
            }
        }

        public enum OverwriteActionType
        {
            Unknown = 0,
            Overwrite = 1,
            Leave = 2
        }

        /// <summary>
        /// Throws when any configuration's per-child instance counts differ from the first
        /// configuration's, checked both ways so extra children are caught too. Differences for
        /// missing components are allowed. A single configuration, or none, needs no check.
        /// </summary>
        public void EnsureAllConfigurationsHaveSameChildren()
        {
            if (configurations.Count == 1) return;
            Dictionary<DocumentNode, long> childCounts = null;
            int sCount = 0;
            foreach (KeyValuePair<string, Configuration> pair in configurations)
            {
                if (sCount++ == 0)
                {
                    childCounts = pair.Value.GetDocumentInstanceCounts();
                }
                else
                {
                    Dictionary<DocumentNode, long> counts = pair.Value.GetDocumentInstanceCounts();
                    foreach (KeyValuePair<DocumentNode, long> childPair in childCounts)
                    {
                        long value;
                        if (!counts.TryGetValue(childPair.Key, out value) || value != childPair.Value)
                        {
                            if (!childPair.Key.IsMissingComponent)
                            {
                                throw new Exception(Application.Current.FindResource("Mismatch of child counts between configurations. Child counts in different configurations do not match.").ToString());
                            }
                        }
                    }
                    foreach (KeyValuePair<DocumentNode, long> childPair in counts)
                    {
                        long value;
                        if (!childCounts.TryGetValue(childPair.Key, out value) || value != childPair.Value)
                        {
                            if (!childPair.Key.IsMissingComponent)
                            {
                                throw new Exception(Application.Current.FindResource("Mismatch occurred between child counts between configurations.").ToString());
                            }
                        }
                    }
                }
            }
        }

        public void AddDefinedProperty(string removeStr, string linkedTo, string value)
        {
            string hSub = "\"SW-";
            int hIndex = linkedTo.IndexOf(hSub);
            linkedTo = (hIndex < 0) ? linkedTo : linkedTo.Remove(hIndex, hSub.Length);
            hIndex = linkedTo.IndexOf(removeStr);
            linkedTo = (hIndex < 0) ? linkedTo : linkedTo.Remove(hIndex, removeStr.Length);
            AlreadyDefinedExpressionValues[linkedTo] = value;
        }

        public Dictionary<String, String> AlreadyDefinedExpressionValues = new Dictionary<string, string>();

        /// <summary>
        /// Adds to the document-level property set.
        /// </summary>
        public void SetCustomProperties(List<UnparsedCustomProperty> rawProps)
        {
            SetCustomProperties(rawProps, customProperties);
        }

        /// <summary>Adds the read properties to the document's own set or to one of its configurations' sets.</summary>
        internal void SetCustomProperties(List<UnparsedCustomProperty> rawProps, HashSet<CustomProperty> customProperties)
        {
            // Each raw property is turned into the typed property of its kind; unknown kinds are
            // skipped.
            foreach (UnparsedCustomProperty prop in rawProps)
            {
                switch (prop.type)
                {
                    case UnparsedCustomProperty.PropertyType.Date:
                        customProperties.Add(new CustomDateProperty(prop.name, prop.value));
                        break;
                    case UnparsedCustomProperty.PropertyType.Number:
                        customProperties.Add(new CustomNumberProperty(prop.name, prop.value));
                        break;
                    case UnparsedCustomProperty.PropertyType.String:
                        customProperties.Add(new CustomStringProperty(prop.name, prop.value, prop.linkedTo));
                        // Linked string properties also record their value under the link's short
                        // name, using the same @<display name>" marker as IsValueTextExp.
                        if (prop.linkedTo != "")
                        {
                            string dispName = (IsVirtual && ImportedFileName.Length > 0) ? ImportedFileName : Filename;
                            string hFind = "@" + dispName + "\"";
                            AddDefinedProperty(hFind, prop.linkedTo, prop.value);
                        }
                        break;
                    case UnparsedCustomProperty.PropertyType.YesNo:
                        customProperties.Add(new CustomYesNoProperty(prop.name, prop.value));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Drops only the cached "no image" picture so the next PreviewImage request reloads it;
        /// the drawing picture stays cached.
        /// </summary>
        public static void InitializeNodeImages()
        {
            noImage = null;
        }

        /// <summary>
        /// Removes by lower-cased existing file name; a name that is not registered is ignored.
        /// </summary>
        public static void RemoveFromExistingDocuments(DocumentNode nodeToRemove)
        {
            DocumentNode removedNode;
            ExistingDocuments.TryRemove(nodeToRemove.existingFilename.ToLower(), out removedNode);
        }
    }
}
