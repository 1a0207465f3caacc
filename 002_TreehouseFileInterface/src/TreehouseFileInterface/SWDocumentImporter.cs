using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swdocumentmgr;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using TreehouseModel;
using System.Windows;
using System.Threading.Tasks;
using FileHandingUtils;
using System.Collections.Concurrent;
using System.Windows.Threading;
using TreehouseObjectLib;


namespace TreehouseFileInterface
{
    public class SWDocumentImporter
    {
        /// <summary>
        /// This delegate is used to pass a found DocumentRoot or an error to a function after the importing has finished. This function is used in th SW document importer when we want to read a bunch of documents and inform his caller that we are done reading them.
        /// </summary>
        /// <param name="docRoot"></param>
        /// <param name="error"></param>
        public delegate void DocumentImportDelegateType(DocumentNode docRoot, string error);
        private SwDMApplication _solidworksDocumentManager;

        private AppSettings Settings;

        /// <summary>
        /// the input files to import
        /// </summary>
        private string[] filesToImport;

        /// <summary>
        /// the delegate to invoke if there's item imported
        /// </summary>
        private DocumentImportDelegateType delegateToInvoke;
        /// <summary>
        /// the dispatcher thread needed (ie. the gui thread)
        /// </summary>
        private Dispatcher invokedDispatcher;

        /// <summary>
        /// the nodes which we have imported (solidworks only supports one level of deep, but some people keep doing configuration specific references, and we should be able
        /// to reuse nodes if we ever find them again, else we go into some infinite recursion)
        /// </summary>
        ConcurrentDictionary<string, DocumentNode> importedNodes = new ConcurrentDictionary<string, DocumentNode>();

        
        public SWDocumentImporter(AppSettings settings)
        {
            Settings = settings;
            // The Document Manager class factory is created through COM from its class id. The
            // returned application object is used for every document this importer opens.
            SwDMClassFactory swDocMgrFactory = (SwDMClassFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00AB5D8D-2B8F-416B-9761-92FACC8872BE")));
            _solidworksDocumentManager = swDocMgrFactory.GetApplication(SwVersion.SwDocumentManagerLicenseKey());
        }

        internal DocumentNode GetDocumentTree(string filename)
        {
            return WalkDocument(filename);
        }

        /// <summary>
        /// This returns as soon as the reader thread starts. The files, dispatcher and callback are
        /// stored in fields, so a second call before the first finishes replaces them.
        /// </summary>
        public void GetDocumentTreeAndInvokeWhenFinished(string[] filenames, Dispatcher invokedDispatcher,
            DocumentImportDelegateType toInvoke)
        {
            this.invokedDispatcher = invokedDispatcher;
            this.filesToImport = filenames;
            this.delegateToInvoke = toInvoke;

            Thread readerThread = new Thread(ReaderThreadStart) { Name = "Document Importing Thread" };
            readerThread.Start(this);

        }

        private void InvokeWithDocumentAndError(DocumentNode imported, string error)
        {
            object[] parameters = new object[] { error };
            // BeginInvoke queues the callback on the UI dispatcher, and the loop below then blocks
            // this reader thread in 60 ms waits until the callback has run. This keeps callbacks
            // in the same order as filesToImport and stops the next file from starting before the
            // UI has handled the current one.
            DispatcherOperation operation = invokedDispatcher.BeginInvoke(DispatcherPriority.Normal, delegateToInvoke, imported, parameters);
            DispatcherOperationStatus status = operation.Status;
            while (status != DispatcherOperationStatus.Completed)
            {
                status = operation.Wait(TimeSpan.FromMilliseconds(60));
                // An aborted operation will never reach Completed, so the wait ends here instead
                // of looping forever.
                if (status == DispatcherOperationStatus.Aborted)
                {
                    break;
                }
            }
        }

        private void StartImporting()
        {
            foreach (string file in filesToImport)
            {
                DocumentNode imported = GetExistingDocument(file);
                if (imported == null)
                {
                    try
                    {
                        // Invoke runs synchronously on the UI thread, so the wait display is shown
                        // before the walk begins.
                        Application.Current.Dispatcher.Invoke(
                            new System.Action(() =>
                            {
                                TreehouseClient.Client?.ShowImportingWaitDisplay(file);
                            }));
                        //clear the graphics representation cache to ensure each new doc gets its previews merged in
                        DocumentNode.InitializeNodeImages();
                        imported = WalkDocument(file);

                        // Drawings are matched only after the whole model tree exists, because the
                        // matching collects nodes from that tree.
                        if (Settings.ImportDrawingsWithModels)
                        {
                            ImportDrawings(Settings.DrawingFolderLocations, imported);
                        }
                    }
                    catch (DocumentImportException didex)
                    {
                        // Import errors become a null document plus a message for the UI callback.
                        InvokeWithDocumentAndError(null, didex.Message);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is turned into a localised message that includes the
                        // file and the exception text.
                        InvokeWithDocumentAndError(null, string.Format(Application.Current.FindResource("Could not import {0} because of uncaught exception.").ToString(), file)
                            + "\n" + string.Format(Application.Current.FindResource("Exception contents: {0}").ToString(), ex.Message));
                    }
                }
                // This runs for every file: for ones found already imported, for newly walked
                // ones, and after a failure reported above, in which case imported is null.
                InvokeWithDocumentAndError(imported, "");
            }
        }

        static string readingComponentFormat;
        private static void ReaderThreadStart(object importerObj)
        {
            SWDocumentImporter importer = importerObj as SWDocumentImporter;
            if (importer == null)
            {
                // Anything other than an SWDocumentImporter passed as the thread argument stops
                // the thread with this exception.
                throw new Exception(Application.Current.FindResource("Cannot start an import thread with anything but an importer.").ToString());
            }
            Application.Current.Dispatcher.Invoke(
                new System.Action(() =>
                {
                    // The export button is disabled on the UI thread before any file is imported.
                    TreehouseClient.Client?.EnableExcelExportButton(false);
                }));
            importer.StartImporting();
        }

        private void AddExistingDocument(DocumentNode node)
        {
            // Keys are lower-cased so that paths differing only in letter case map to one node.
            // Every lookup has to lower-case its key the same way.
            importedNodes[node.ExistingFullPath.ToLowerInvariant()] = node;
        }

        private DocumentNode GetExistingDocument(string path)
        {
            DocumentNode ret = DocumentNode.GetExistingDocument(path);

            //if retrieval from DocumentNode failed try to retrieve it form the importer object dictionary
            if (ret == null)
            {
                // This is lower-cased to match the keys written by AddExistingDocument.
                this.importedNodes.TryGetValue(path.ToLowerInvariant(), out ret);
            }

            return ret;
        }

        /// <summary>
        /// From the ISwDMDocument interface for a document, get a DocumentNode tree structure that describes the model being imported.
        /// </summary>
        /// <param name="dmDoc"></param>
        /// <returns></returns>
        private DocumentNode WalkDocument(ISwDMDocument dmDoc)
        {
            try
            {
                // this is to be used for older file versions (releases before SW 2004) that cannot be expanded at all.
                if (dmDoc.GetVersion() < 2200)
                {
                    throw new DocumentImportException(string.Format(Application.Current.FindResource("Treehouse cannot import {0} because it was saved in a version of SOLIDWORKS earlier than 2003.").ToString(),
                        System.IO.Path.GetFileName(dmDoc.FullName)) + "\n" + Application.Current.FindResource("To import the document, please save it in a later version of SOLIDWORKS.").ToString());
                }

                // Another path or thread may already have created this node, in which case that
                // instance is returned and the file is not read again.
                DocumentNode node = GetExistingDocument(dmDoc.FullName);
                if (node != null)
                {
                    return node;
                }

                // read the document file for all the external references to other documents.
                if(string.IsNullOrWhiteSpace(readingComponentFormat))
                {
                    readingComponentFormat = Application.Current.FindResource("Reading component {0}").ToString();
                }

                SolidWorksIOHelper.SendStatusUpdate(string.Format(readingComponentFormat,Path.GetFileName(dmDoc.FullName)));

                node = new DocumentNode(dmDoc.FullName, Settings);
                // The node is registered before its references and components are walked. When a
                // reference leads back to this file, GetExistingDocument returns this same node,
                // which ends the recursion instead of walking the file again.
                AddExistingDocument(node);

                // get a color preview of the document for rendering later and add it to the dictionary of previews
                SWPreviewImageReader.GetDocumentPreviewAsync(node);

                // re-walk the document file for its model references
                GetModelReferencesUsingSWDocMgr(dmDoc, node);

                // re-walk the document file for its external references
                GetExternalReferencesUsingSWDocMgr(dmDoc, node);

                // read the configurations of the document, if it's an assembly
                ReadConfigurations(dmDoc, node);
                // since it's a file we haven't imported, get its properties now
                node.SetCustomProperties(SWPropertiesGetter.GetDocumentCustomPropertiesFromDocMan(dmDoc, false));
                node.DefaultProperties = SWPropertiesGetter.GetDocumentDefaultPropertiesFromDocMan(dmDoc, false);

                return node;
            }
            catch (Exception ex)
            {
                throw;
            }
            // Any failure while walking, including a rejected version or a component error,
            // is passed to the caller.
        }

        private DocumentNode WalkDocument(string documentPath)
        {
            //if document is already imported just return the imported document
            DocumentNode n = GetExistingDocument(documentPath);
            if (n != null)
            {
                return n;
            }

            bool file_exists = File.Exists(documentPath);

            //try to check if the document is an asmtree (expanded asmtree)
            if (Path.GetExtension(documentPath).ToLower() == ".asmtree" && file_exists)
            {                
                string messages;
                n = DocumentNode.ReadDocumentNode(documentPath, Settings, out messages);                
                return n;
            }

            //check if in general the file is a part, assembly or a drawing
            SwDmDocumentType documentType = GetDocumentType(documentPath);
            if (documentType != SwDmDocumentType.swDmDocumentUnknown)
            {
                SwDmDocumentOpenError openError = SwDmDocumentOpenError.swDmDocumentOpenErrorNone;

                if (file_exists)
                {
                    ISwDMDocument swDMDocument = _solidworksDocumentManager.GetDocument(documentPath, documentType, true, out openError);
                    if (swDMDocument != null)
                    {
                        if (openError == SwDmDocumentOpenError.swDmDocumentOpenErrorNone)
                        {
                            // The document is walked only when it opened without error. Other open
                            // errors leave n null, except for file-not-found, which is handled
                            // below.
                            n = WalkDocument(swDMDocument);
                        }
                        else if (openError == SwDmDocumentOpenError.swDmDocumentOpenErrorFileNotFound)
                        {
                            // A missing file gets a node marked as not existing. Registering it
                            // means later references to the same path reuse it instead of trying
                            // again.
                            n = new DocumentNode(documentPath, false, Settings);
                            AddExistingDocument(n);
                        }
                        // The document is closed after the walk in every branch in which it was
                        // opened.
                        swDMDocument.CloseDoc();
                    }
                }
                else
                {
                    // A path that does not exist on disk is recorded the same way as a
                    // file-not-found open error.
                    n = new DocumentNode(documentPath, false, Settings);
                    AddExistingDocument(n);
                }
            }
            else //document type is unknown
            {
                //add document node with default properties
                n = new DocumentNode(documentPath, File.Exists(documentPath), Settings);
                // Empty default properties and a single "Default" configuration give later code at
                // least one configuration and a non-null property set to work with.
                n.DefaultProperties = new SWDefaultProperties("", "", "", "", "");


                n.AddConfiguration("Default", "", true, "", false);

                AddExistingDocument(n);
            }

            return n;
        }

        private void ReadConfigurations(ISwDMDocument dmDoc, DocumentNode docNode)
        {
            // for each configuration in the document:
            string[] configurationNames = (string[])dmDoc.ConfigurationManager.GetConfigurationNames();

            // The search option object comes from the shared Document Manager application. Its
            // filters and search paths are saved here and changed for this walk, and they are
            // restored after the parallel loop.
            SwDMSearchOption searchOption = this._solidworksDocumentManager.GetSearchOptionObject();
            int searchFilters = searchOption.SearchFilters;
            searchOption.SearchFilters = (int)(SwDmSearchFilters.SwDmSearchForPart);

            string[] searchPaths = searchOption.GetAllSearchPaths() as string[];
            // The document's own folder is added so that components stored next to the assembly
            // can be resolved.
            searchOption.AddSearchPath(Path.GetDirectoryName(dmDoc.FullName));
            searchOption.SearchFilters = (int)(SwDmSearchFilters.SwDmSearchForPart | SwDmSearchFilters.SwDmSearchInContextReference |
                SwDmSearchFilters.SwDmSearchRootAssemblyFolder | SwDmSearchFilters.SwDmSearchExternalReference);

            // Configurations are read in parallel, and each body adds to the same docNode and
            // shares dmDoc and searchOption.
            Parallel.ForEach<string>(configurationNames, configName =>
            {
                ISwDMConfiguration dmConfig = dmDoc.ConfigurationManager.GetConfigurationByName(configName);
                ISwDMConfiguration11 dmConfig11 = dmConfig as ISwDMConfiguration11;

                bool isSpeedPak = false;
                if (dmConfig11 != null)
                {
                    isSpeedPak = dmConfig11.IsSpeedPak();
                }
                // create a model configuration
                docNode.AddConfiguration(dmConfig.Name, dmConfig.GetParentConfigurationName(), true, "", isSpeedPak).SetCustomProperties(
                    SWPropertiesGetter.GetConfigSpecificCustomProperties(dmConfig));

                // get its components
                ISwDMConfiguration2 dmConfig2 = dmConfig as ISwDMConfiguration2;
                if (dmConfig2 == null)
                {
                    // An exception thrown inside Parallel.ForEach reaches the caller wrapped in an
                    // AggregateException. WalkDocument's catch then passes it on to its caller.
                    throw new DocumentImportException(string.Format(Application.Current.FindResource("Could not retrieve components for {0}").ToString(), docNode.Filename));
                }
                object comps = dmConfig2.GetComponents();

                if (comps != null)
                {
                    object[] components = (object[])comps;

                    if (components != null)
                    {
                        foreach (object dmComponent in components)
                        {
                            ISwDMComponent4 dmComp = dmComponent as ISwDMComponent4;
                            if (dmComp == null)
                            {
                                if (dmComponent as ISwDMComponent != null)
                                {
                                    // An entry that does not support ISwDMComponent4 stops the
                                    // whole configuration loop. The message carries the component
                                    // name when the entry is at least an ISwDMComponent, and an
                                    // empty name otherwise.
                                    throw new DocumentImportException(string.Format(Application.Current.FindResource("Cannot find component {0} of assembly {1}").ToString(), (dmComponent as ISwDMComponent).Name, docNode.Filename));
                                }
                                else
                                {
                                    throw new DocumentImportException(string.Format(Application.Current.FindResource("Cannot find component {0} of assembly {1}").ToString(), "", docNode.Filename));
                                }
                            }
                            // Only part and assembly components are walked, so other component
                            // types are not added to the configuration.
                            if (dmComp.DocumentType == SwDmDocumentType.swDmDocumentAssembly ||
                                 dmComp.DocumentType == SwDmDocumentType.swDmDocumentPart)
                            {
                                // get its referenced document
                                SwDmDocumentOpenError getError;
                                ISwDMDocument compDoc = dmComp.GetDocument2(true, searchOption, out getError);
                                DocumentNode node = null;
                                // Document Manager opens the component only when it resolves
                                // cleanly. Anything else falls to the placeholder branch below.
                                if (compDoc != null && getError == SwDmDocumentOpenError.swDmDocumentOpenErrorNone)
                                {
                                    node = WalkDocument(compDoc);
                                    // add this node to the document's external references
                                    if (dmComp.IsVirtual)
                                    {
                                        node.IsVirtual = true;
                                    }
                                    //Set second name if needed.
                                    ISwDMComponent7 dmComp7 = dmComponent as ISwDMComponent7;
                                    if (dmComp7 != null)
                                    {
                                        // An existing Name2 on a shared node is kept. Only a node
                                        // without one takes the name from this component.
                                        if (string.IsNullOrEmpty(node?.Name2))
                                        {
                                            node.Name2 = dmComp7.Name2;
                                        }
                                    }

                                }
                                else
                                {
                                    DocumentTypeEnum documentType;
                                    switch (dmComp.DocumentType)
                                    {
                                        case SwDmDocumentType.swDmDocumentAssembly:
                                            documentType = DocumentTypeEnum.Assembly;
                                            break;
                                        case SwDmDocumentType.swDmDocumentDrawing:
                                            documentType = DocumentTypeEnum.Drawing;
                                            break;
                                        case SwDmDocumentType.swDmDocumentPart:
                                            documentType = DocumentTypeEnum.Part;
                                            break;
                                        default:
                                            documentType = DocumentTypeEnum.Unknown;
                                            break;
                                    }
                                    // When the component file cannot be opened, an external
                                    // reference with the same name and type is reused. A
                                    // placeholder node is created only if none exists.
                                    node = docNode.FindExternalReferenceWithNameAndType(dmComp.Name, documentType);
                                    if (node == null)
                                    {
                                        node = new DocumentNode(dmComp.Name, dmComp.ConfigurationName, documentType, Settings);
                                    }
                                }
                                // The component document is closed whether or not it opened
                                // without error.
                                if (compDoc != null)
                                {
                                    compDoc.CloseDoc();
                                }
                                try
                                {
                                    string configToPick = "";
                                    string findConfig = (dmComponent as ISwDMComponent).ConfigurationName;
                                    // If the referenced node has no configuration with the
                                    // component's configuration name, the node's active
                                    // configuration is used instead.
                                    if (node.ContainsConfiguration(findConfig))
                                    {
                                        configToPick = findConfig;
                                    }
                                    else
                                    {
                                        configToPick = node.ActiveConfiguration;
                                    }
                                    bool isSuppressed = dmComp.IsSuppressed();
                                    bool isHidden = dmComp.IsHidden();
                                    docNode.AddChildToConfiguration(configName, node, configToPick, isSuppressed, 1, true, false);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                }

                            }
                        }

                    }
                }
            });
            // This restores the filters and search paths saved before the loop. It removes the
            // folder added above and puts back each path that was present before.
            searchOption.SearchFilters = searchFilters;
            searchOption.ClearAllSearchPaths();
            if (searchPaths != null)
            {
                foreach (string path in searchPaths)
                {
                    searchOption.AddSearchPath(path);
                }
            }


            // The active configuration is set only after every configuration has been added.
            docNode.ActiveConfiguration = dmDoc.ConfigurationManager.GetActiveConfigurationName();


        }

        /*
         * FillProperties(DocumentNode) - for updating a currently existing representation of a document that has just been saved
         * so the document node can then read the saved file into it.
         * */
        internal void FillProperties(DocumentNode doc)
        {
            // Only files with a known SOLIDWORKS extension are read again. Other files leave doc
            // unchanged.
            SwDmDocumentType documentType = GetDocumentType(doc.ExistingFullPath);

            if (documentType != SwDmDocumentType.swDmDocumentUnknown)
            {
                LocalDocumentWalkArguments walkArguments = new LocalDocumentWalkArguments((byte)TraversalType.References,
                    (byte)ReadFileTypes.None, false, false, 0, 0,
                    0, 0, false, null); // walk args to get the external references (drawings), and it does not need to walk drawings or assemblies its own-self

                SwDmDocumentOpenError openError = SwDmDocumentOpenError.swDmDocumentOpenErrorNone;
                ISwDMDocument swDMDocument = _solidworksDocumentManager.GetDocument(doc.ExistingFullPath, documentType, true, out openError);
                if (swDMDocument != null)
                {
                    // Properties are replaced only when the file opened without error, and the
                    // document is closed in either case.
                    if (openError == SwDmDocumentOpenError.swDmDocumentOpenErrorNone)
                    {
                        doc.SetCustomProperties(SWPropertiesGetter.GetDocumentCustomPropertiesFromDocMan(swDMDocument, false));
                        doc.DefaultProperties = SWPropertiesGetter.GetDocumentDefaultPropertiesFromDocMan(swDMDocument, false);
                    }
                    swDMDocument.CloseDoc();
                }
            }
        }

        /// <summary>
        /// From the ISwDMDocument interface for a document, get a DocumentNode tree structure that describes the model being imported.
        /// </summary>
        /// <param name="swDMDocumentToWalk"></param>
        /// <returns></returns>
        private void GetModelReferencesUsingSWDocMgr(ISwDMDocument swDMDocumentToWalk, DocumentNode parent)
        {
            try
            {
                SwDMSearchOption searchOption = this._solidworksDocumentManager.GetSearchOptionObject();
                int originalFilter = searchOption.SearchFilters;
                // Only part references are searched while this reads the model references, and the
                // original filter is restored right after the call.
                searchOption.SearchFilters = (int)(SwDmSearchFilters.SwDmSearchForPart);

                object extRes;
                object unresVal = null;
                // ISwDMDocument5 also reports which references are unresolved. The older call
                // gives no such flags, so every reference it returns is kept.
                ISwDMDocument5 dm5 = swDMDocumentToWalk as ISwDMDocument5;
                if (dm5 != null)
                {
                    extRes = dm5.GetAllExternalReferences2(searchOption, out unresVal);
                }
                else
                {
                    extRes = swDMDocumentToWalk.GetAllExternalReferences(searchOption);
                    unresVal = null;
                }

                searchOption.SearchFilters = originalFilter;
                if (extRes != null)
                {

                    List<string> references;
                    string[] externalReferences = extRes as string[];

                    if (externalReferences.Length != 0)
                    {
                        //remove unresolved external references
                        references = new List<string>(externalReferences);
                        if (unresVal != null)
                        {
                            int[] unres = unresVal as int[];

                            int refCount = unres.Length;
                            //remove the unresolved external refernce
                            if (refCount > 0)
                            {
                                // The loop runs backwards so that RemoveAt does not shift the
                                // entries still to be checked. The flags line up by index with
                                // externalReferences, and a value of 1 marks an unresolved entry.
                                // For example, with flags [0,1,1] it removes index 2 and then
                                // index 1, which leaves the first path.
                                for (int i = refCount - 1; i >= 0; i--)
                                {
                                    if (unres[i] == 1)
                                    {
                                        references.RemoveAt(i);
                                    }
                                }
                            }
                        }

                        // References are walked in parallel, and each thread adds to
                        // parent.ModelReferences.
                        Parallel.ForEach<string>(references, modelReferencePath =>
                        {
                            if (modelReferencePath != null && modelReferencePath.Length > 0)
                            {
                                string modelReferenceFileName;
                                modelReferenceFileName = modelReferencePath.ToLowerInvariant();
                                if (File.Exists(modelReferenceFileName))
                                {
                                    File.GetAttributes(modelReferenceFileName);
                                }
                                DocumentNode modelRefNode;
                                // WalkDocument is given the original path, not the lower-cased
                                // one, so the node keeps the file's own casing.
                                modelRefNode = WalkDocument(modelReferencePath);

                                parent.ModelReferences.Add(modelRefNode);
                            }
                        });


                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void GetExternalReferencesUsingSWDocMgr(ISwDMDocument swDMDocumentToWalk, DocumentNode parent)
        {
            try
            {
                object extRes;
                object unresVal = null;
                object resolve = null;
                // if a drawing, get the list of models used inside
                SwDMSearchOption searchOption = this._solidworksDocumentManager.GetSearchOptionObject();
                int originalFilter = searchOption.SearchFilters;
                // Part and assembly references are searched, and the original filter is restored
                // once the call returns.
                searchOption.SearchFilters = (int)(SwDmSearchFilters.SwDmSearchForPart |
                    SwDmSearchFilters.SwDmSearchForAssembly);

                ISwDMDocument21 dm21 = (ISwDMDocument21)swDMDocumentToWalk;
                if (dm21 != null)
                {

                    object refList = null;
                    object swDmDisplayState = null;

                    // Alternate drawings (with multiple sheets), for example, have external references from
                    // more than one sheet. The Display States are stored in different sheets so we want to display
                    // and ID drawings based on its current Display State.

                    //Use this method to retrieve all display states in all the sheets as well as the  active display state
                    extRes = (string[])dm21.GetAllExternalReferences5(searchOption, out unresVal, out refList, out swDmDisplayState, out resolve);
                }
                else
                {
                    extRes = swDMDocumentToWalk.GetAllExternalReferences(searchOption);
                    unresVal = null;
                }
                searchOption.SearchFilters = originalFilter;

                if (extRes != null)
                {
                    List<string> references;
                    List<string> importedReferences = null;

                    string[] externalReferences = extRes as string[];
                    // The resolved names are returned only by the GetAllExternalReferences5 call.
                    string[] importedFileName = resolve as string[];
                    if (externalReferences.Length != 0)
                    {
                        references = new List<string>(externalReferences);
                        // remove unresolved external refs if there are ANY
                        if (unresVal != null)
                        {
                            int[] unres = unresVal as int[];

                            int refCount = unres.Length;
                            //remove the unresolved external refernce
                            if (refCount > 0)
                            {
                                // The loop runs backwards so each RemoveAt keeps the remaining
                                // indices aligned with the unresolved flags. A flag of 1 drops the
                                // path at the same index.
                                for (int i = refCount - 1; i >= 0; i--)
                                {
                                    if (unres[i] == 1)
                                    {
                                        references.RemoveAt(i);
                                        if (importedFileName != null && i < importedFileName.Length)
                                        {
                                            importedFileName = importedFileName.Where((name, index) => index != i).ToArray();
                                        }
                                    }
                                }
                            }
                        }

                        //external references has got the actual file name of the resolved file.

                        if (importedFileName.Length != 0)
                        {
                            importedReferences = new List<string>(importedFileName);
                        }


                        // The two enumerators advance together, so the resolved name at position i
                        // is paired with reference i. The pairing is only correct while both lists
                        // keep the same order and length.
                        var referencesEnumerator = references.GetEnumerator();
                        var importedReferencesEnumerator = importedReferences.GetEnumerator();
                        while(referencesEnumerator.MoveNext())
                        {
                            string referencePath;
                            referencePath = referencesEnumerator.Current.ToLowerInvariant();
                            if (referencePath != null && referencePath.Length > 0)
                            {
                                if (File.Exists(referencePath))
                                {
                                    File.GetAttributes(referencePath);
                                }
                                DocumentNode refNode;
                                refNode = WalkDocument(referencePath);

                                string actualFileName;

                                //try to find if we have imported actual file name rather than resolved paths and convert it 
                                //to the file name without extension, the actual file name will be used in drawing sheets, when
                                //we switch between sheets
                                if(importedReferencesEnumerator.MoveNext())
                                {
                                    actualFileName = importedReferencesEnumerator.Current.ToLowerInvariant();
                                    // The name is stored without extension and in lower case, for
                                    // example "C:\A\Bracket.SLDPRT" becomes "bracket".
                                    refNode.ImportedFileName = System.IO.Path.GetFileNameWithoutExtension(actualFileName);
                                
                                }



                                parent.ExternalReferences.Add(refNode);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void GetLinkedAttachmentsUsingSWDocMgr(LocalDocumentWalkArguments walkArguments, ISwDMDocument swDMDocumentToWalk, DocumentNode parent)
        {

        }

        public static SwDmDocumentType GetDocumentType(string documentPath)
        {
            // The extension match ignores case, and the older three-letter extensions map to the
            // same types as the SOLIDWORKS ones.
            switch (System.IO.Path.GetExtension(documentPath).ToLowerInvariant())
            {
                case @".prt":
                case @".sldprt":
                    return SwDmDocumentType.swDmDocumentPart;
                case @".asm":
                case @".sldasm":
                    return SwDmDocumentType.swDmDocumentAssembly;
                case @".drw":
                case @".slddrw":
                    return SwDmDocumentType.swDmDocumentDrawing;
                default:
                    return SwDmDocumentType.swDmDocumentUnknown;
            }
        }



        public void ImportDrawings(List<string> folderLocations, DocumentNode rootNode)
        {
            // The list is copied so that trimming it does not change the folder list held in the
            // settings.
            List<string> uniqueFolderLocations = new List<string>(folderLocations);
            getUniqueFolderLocations(uniqueFolderLocations);

            ConcurrentDictionary<string, DocumentNode> documentNameVsNode = new ConcurrentDictionary<string, DocumentNode>();
            // The root is matched only when it exists on disk or is a save-as-new document, and is
            // neither missing nor virtual.
            if (rootNode.IsExistingDocument || rootNode.IsSaveAsNewDoc)
            {
                if (!rootNode.IsMissingComponent && !rootNode.IsVirtual)
                    documentNameVsNode.TryAdd(rootNode.ExistingFullPath, rootNode);
            }

            //Get all the parts and asms as a flat list within the first level of referenced assembly.
            getAllNonDrawingNodes(ref documentNameVsNode, rootNode);

            // With no document to match, no folder is searched.
            if (documentNameVsNode.Count == 0)
                return;

            //Get all the folder paths of 'parts and assemblies'.
            TreehouseModel.HashSet<string> documentFolders = new TreehouseModel.HashSet<string>();
            getFolderPaths(documentNameVsNode, ref documentFolders);


            //Check to see if we need to open any new drawing references. If we need, we must explicitely call this.
            List<string> explicitlySearchPaths = new List<string>();
            // This uses every pair of a drawing folder and a document folder. A document folder
            // that lies inside a drawing folder is searched on its own first. For example, drawing
            // folder C:\Proj with document folder C:\Proj\Asm searches C:\Proj\Asm.
            foreach (string drawingSearchPath in uniqueFolderLocations)
            {
                foreach (string documentFolder in documentFolders)
                {
                    //If drawing folder location is within 'assemblie's folder,
                    //we don't have to search for the drawing. 
                    if ((documentFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).StartsWith(drawingSearchPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                        explicitlySearchPaths.Add(documentFolder);
                }
            }

            //Find all the drawing references for a given location.
            if (explicitlySearchPaths.Count > 0)
            {
                ConcurrentDictionary<string, string[]> explicitDrawingVsExtReferences = getDrawingReferences(explicitlySearchPaths);

                associateDrawings(explicitDrawingVsExtReferences, documentNameVsNode);
            }

            // Only entries equal to a searched document folder are removed, so a folder is not
            // scanned twice.
            foreach (string location in explicitlySearchPaths)
            {
                uniqueFolderLocations.Remove(location);
            }

            // Documents matched in the first pass were removed from documentNameVsNode, so this
            // pass runs only if some are still unmatched.
            if (documentNameVsNode.Count > 0 && uniqueFolderLocations.Count > 0)
            {
                ConcurrentDictionary<string, string[]> drawingVsExtReferences = getDrawingReferences(uniqueFolderLocations);

                associateDrawings(drawingVsExtReferences, documentNameVsNode);
            }

        }


        /// <summary>
        /// Find all the drawing references for a given location
        /// </summary>
        /// <param name="foldersToSearch">Path of a filder containing drawings</param>
        /// <returns>A dictionary with drawing path as key and an array of references within that drawing.</returns>
        private ConcurrentDictionary<string, string[]> getDrawingReferences(List<string> foldersToSearch)
        {
            //Recursively searching for drawings is time-consuming, when walking for a heavy weight asm.
            //Moving this part inside the thread and processing different drawings in parallel will reduce the time significantly.

            List<string> drawingFilePaths = getDrawingFilePaths(foldersToSearch);
            ConcurrentDictionary<string, string[]> drawingVsExtReferences = new ConcurrentDictionary<string, string[]>();

            // Twenty drawings is the threshold. At or below it the drawings are read one after
            // another, and above it they are read in parallel.
            if (drawingFilePaths.Count > 20)
            {
                //Use parallel threads only if there are more than 20 drawings.
                Parallel.ForEach(Partitioner.Create(0, drawingFilePaths.Count), (range, loopState) =>
                {
                    for (int paraFileCounter = range.Item1; paraFileCounter < range.Item2; paraFileCounter++)
                    {
                        string[] drawingExternalReferences = getAllExternalReferences4(drawingFilePaths[paraFileCounter]);
                        // Drawings that could not be opened or read return null and are left out
                        // of the dictionary.
                        if (drawingExternalReferences != null)
                        {
                            drawingVsExtReferences.TryAdd(drawingFilePaths[paraFileCounter], drawingExternalReferences);
                        }
                    }
                });
            }
            else
            {
                //Use a sequential call for < 20 drawings (smallest file < 4kb)
                foreach (string drawingFilePath in drawingFilePaths)
                {
                    string[] drawingExternalReferences = getAllExternalReferences4(drawingFilePath);
                    if (drawingExternalReferences != null && !drawingVsExtReferences.ContainsKey(drawingFilePath))
                    {
                        drawingVsExtReferences.TryAdd(drawingFilePath, drawingExternalReferences);
                    }
                }
            }

            return drawingVsExtReferences;
        }


        /// <summary>
        /// Remove sublevel paths from given drawing paths
        /// </summary>
        /// <param name="drawingFolderLocations">Drawing locations</param>
        private static void getUniqueFolderLocations(List<string> drawingFolderLocations)
        {
            List<string> locationsToRemove = new List<string>();

            List<string>.Enumerator folderEnumerator = drawingFolderLocations.GetEnumerator();
            while (folderEnumerator.MoveNext())
            {
                foreach (string currentFolder in drawingFolderLocations)
                {
                    //If the drawing location is within 'assemblies' folder, we can ignore it.
                    if (folderEnumerator.Current.StartsWith(currentFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar) &&
                        folderEnumerator.Current.Length > currentFolder.Length)
                    {
                        locationsToRemove.Add(folderEnumerator.Current);
                    }
                }
            }

            //remove sublevel paths from the SearchLocation path.
            foreach (var itemToRemove in locationsToRemove)
            {
                // Removals happen after the loops because a List cannot change while it is being
                // enumerated.
                drawingFolderLocations.Remove(itemToRemove);
            }
        }


        /// <summary>
        /// Attach drawings to assemblies
        /// </summary>
        /// <param name="drawingVsExtReferences"></param>
        /// <param name="documentNameVsNode"></param>
        private void associateDrawings(ConcurrentDictionary<string, string[]> drawingVsExtReferences,
            ConcurrentDictionary<string, DocumentNode> documentNameVsNode)
        {
            List<string> associatedAssemblies = new List<string>();

            foreach (var document in documentNameVsNode)
            {
                if (document.Value.IsExistingDocument || document.Value.IsSaveAsNewDoc)
                {
                    foreach (var drawing in drawingVsExtReferences)
                    {
                        bool isExternalReferenceExists = false;

                        //If this drawing is a reference of the current component (which is again drawing), 
                        //it is a drawing within a drawing. 
                        //Will not associate it as a strange thing.
                        foreach (DocumentNode references in document.Value.GetChildComponent())
                        {
                            // A drawing that is already a child of a drawing node is not attached
                            // to it again.
                            if (document.Value.IsDrawing && references.ExistingFullPath == drawing.Key)
                            {
                                isExternalReferenceExists = true;
                                break;
                            }
                        }

                        foreach (var externalRef in drawing.Value)
                        {
                            // A drawing's reference paths are compared with the document path
                            // without regard to case.
                            if ((!isExternalReferenceExists) &&
                                string.Equals(externalRef, document.Key, StringComparison.CurrentCultureIgnoreCase))
                            {
                                DocumentNode docNodeAlt = null;

                                //Drawing may have beend added as a child reference earlier
                                //when certain assemblie's drawing is walked.
                                //Therefore check whether it is already imported, if not add it as a new node.
                                docNodeAlt = GetExistingDocument(drawing.Key.ToLower());
                                if (docNodeAlt == null)
                                    docNodeAlt = new DocumentNode(drawing.Key, Settings);


                                SwDmDocumentOpenError opErr = SwDmDocumentOpenError.swDmDocumentOpenErrorNone;
                                SwDmDocumentType docType = GetDocumentType(drawing.Key);

                                foreach (Configuration config in document.Value.Configurations())
                                {
                                    // The drawing is added under every configuration of the
                                    // document, using the drawing's own active configuration.
                                    document.Value.AddChildToConfiguration(config.Name, docNodeAlt,
                                        docNodeAlt.ActiveConfiguration, false, 1, true, true);
                                }

                                associatedAssemblies.Add(document.Key);

                                SwDMDocument18 swDM18Doc = (SwDMDocument18)(_solidworksDocumentManager.GetDocument(drawing.Key, docType,
                                    true, out opErr));

                                // discover what its custom properties are if we haven't already, don't inherit custom properties.
                                // discover what its default properties are if we haven't already, don't inherit default properties, but don't look at the model properties
                                AddExistingDocument(docNodeAlt);
                                docNodeAlt.SetCustomProperties(SWPropertiesGetter.GetDocumentCustomPropertiesFromDocMan(swDM18Doc, false));
                                docNodeAlt.DefaultProperties = SWPropertiesGetter.GetDocumentDefaultPropertiesFromDocMan(swDM18Doc, false);

                                // Once a drawing matches, its remaining references are skipped for
                                // this document.
                                break;

                            }
                        }

                    }
                }
            }
            //Remove documents which are already associated to drwaings.
            //This is to save time when associating assemblies with multiple references.
            foreach (string associatedAssembly in associatedAssemblies)
            {
                DocumentNode dummy;
                documentNameVsNode.TryRemove(associatedAssembly, out dummy);
            }
        }



        private void getFolderPaths(
                    ConcurrentDictionary<string, DocumentNode> documentNameVsNode,
                    ref TreehouseModel.HashSet<string> documentFolders)
        {
            foreach (var document in documentNameVsNode)
            {
                // Each distinct folder that holds a matched document is collected once.
                documentFolders.Add(System.IO.Path.GetDirectoryName(document.Key));
            }
            getUniqueFolderLocations(new List<string>(documentFolders));
        }

        private void getAllNonDrawingNodes(ref ConcurrentDictionary<string, DocumentNode> documentNameVsNode, DocumentNode node)
        {
            foreach (DocumentNode docNode in node.NonDrawingChildren())
            {
                if (docNode.IsExistingDocument || docNode.IsSaveAsNewDoc)
                {
                    // safeguard against missing reference nodes or virtual components which are not on the drive. 
                    // also safeguard against assemblies that have already been added to the list.
                    if (!docNode.IsMissingComponent && !docNode.IsVirtual && !documentNameVsNode.ContainsKey(docNode.ExistingFullPath))
                    {
                        documentNameVsNode.TryAdd(docNode.ExistingFullPath, docNode);
                        // Only assemblies are walked further, because parts have no components.
                        if (docNode.IsAssembly)
                        {
                            getAllNonDrawingNodes(ref documentNameVsNode, docNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get first level drawing files located in the search paths given.
        /// </summary>
        /// <param name="drawingFolderLocations">Search path location</param>
        /// <returns>List of drawing files</returns>
        private List<string> getDrawingFilePaths(List<string> drawingFolderLocations)
        {
            List<string> drawingFilePaths = new List<string>();

            foreach (string location in drawingFolderLocations)
            {
                try
                {
                    // Folders that do not exist are skipped, and an unauthorised folder skips the
                    // rest of that folder's scan.
                    if (!System.IO.Directory.Exists(location))
                    {
                        continue;
                    }

                    // The search covers every subfolder of the location.
                    var documentPaths = System.IO.Directory.GetFiles(location, "*.slddrw", System.IO.SearchOption.AllDirectories);
                    foreach (var documentPath in documentPaths)
                    {
                        drawingFilePaths.Add(documentPath);
                    }
                }
                catch (System.UnauthorizedAccessException)
                {
                }
            }
            return drawingFilePaths;
        }

        /// <summary>
        /// Get external references of a drawing
        /// </summary>
        /// <param name="drawingFilePath">The path of the drawing</param>
        /// <returns>A list of paths of the references</returns>
        private string[] getAllExternalReferences4(string drawingFilePath)
        {
            string[] references = null;
            object unresolved = null;
            object refList = null;
            object implicitRef = null;


            SwDMSearchOption searchOption = _solidworksDocumentManager.GetSearchOptionObject();
            SwDmDocumentOpenError opError = SwDmDocumentOpenError.swDmDocumentOpenErrorNone;
            SwDmDocumentType docType = GetDocumentType(drawingFilePath);

            // The document type comes from the extension, so the drawing is opened as a drawing.
            SwDMDocument18 doc = (SwDMDocument18)(_solidworksDocumentManager.GetDocument(drawingFilePath, docType, true, out opError));

            try
            {
                // References are read only when the drawing opened without error. Otherwise null
                // is returned, and an exception from the call also gives null.
                if (opError == SwDmDocumentOpenError.swDmDocumentOpenErrorNone)
                {
                    references = doc.GetAllExternalReferences4(searchOption,
                        out unresolved, out refList, out implicitRef) as string[];
                }
            }
            catch (Exception ex)
            {
            }
            if (doc != null)
            {
                doc.CloseDoc();
            }
            return references;
        }

    }

}
