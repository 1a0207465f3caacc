using System;
using System.Collections.Generic;
using TreehouseModel;
using System.Windows;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swdocumentmgr;
using System.Runtime.InteropServices;
using System.IO;
using Configuration = TreehouseModel.Configuration;
namespace TreehouseFileInterface
{
    public class SWDocumentExporter
    {
        private const int UseInternalResolvedValueToggle = 888888;
        private const int FileWithSameTitleAlreadyOpenError = 65536;
        private const int EncryptedFileError = 131072;
        private const int LoadLightweightOpenOption = 128;
        private const int CopyDocOptionsNone = 0;
        private const int CopyDocDisableUI = 1;
        private const int CopyDocResultNotCopied = 2;
        private const int AllReferencesSearchFilter = 16;

        private SWApp swApp;
        private TreehouseObjectLib.AppSettings Settings;
        private List<string> SearchFolderPaths = new List<string>();

        public SWDocumentExporter(TreehouseObjectLib.AppSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Maps the node to the SOLIDWORKS document type. Anything that is neither part nor
        /// assembly is treated as a drawing.
        /// </summary>
        private int NodeType(DocumentNode node)
        {
            //if the node type is a Part, 1
            if (node.IsPart)
                return (int)swDocumentTypes_e.swDocPART;
            //if the node type is an Assebly , 2
            if (node.IsAssembly)
                return (int)swDocumentTypes_e.swDocASSEMBLY;
            //else, drawing is node type, 3
            return (int)swDocumentTypes_e.swDocDRAWING;
        }

        private bool DocumentExistsOnDisk(DocumentNode node)
        {
            return File.Exists(node.SaveAsNewPath + node.Filename);
        }

        public void ExportFileStructure(DocumentNode node)
        {
            //starts SW
            swApp = SWUtils.GetSolidworksApp(Settings);
            //grabs the app
            SolidWorks.Interop.sldworks.SldWorks app = swApp.TheApp;
            //user preferenced are set to input temporary Internal_Values
            app.SetUserPreferenceToggle(UseInternalResolvedValueToggle, true);

            //check the current revision number of sw
            string sRevNum = app.RevisionNumber().Substring(0, 2);
            // Only a SOLIDWORKS whose revision string starts with "27" passes this check. Every
            // other revision stops the export before any file is touched.
            const string SW2019 = "27";

            if (SW2019 != sRevNum)
                throw new OldSolidworksVersionRunningException(string.Format(Application.Current.FindResource("An older version of SOLIDWORKS is running. Please exit SOLIDWORKS it before exporting. Version running: {0}").ToString(),
                               app.RevisionNumber()));

            //set a model doc2, this might be for reading the file structure
            ModelDoc2 theDoc = null;
            //sets a bool to false
            bool closeReturnedDocWhenFinished = false;

            //dumb method to grab search folders first
            string oldSearchFolders = app.GetSearchFolders((int)swFileLocationType_e.swFileLocationsDocuments);
            // On failure the preference is turned off and SOLIDWORKS is closed. The user's search
            // folders are not restored on this path.
            try
            {
                //attempts to copy the documents in thte node
                if (CopyDocuments(node))
                {
                    //new code includes the starting folders with the paths to deal with missing referenced documents
                    string newSearchFolders = "";
                    //for every folder path in the searchfolderpaths
                    foreach (string path in SearchFolderPaths)
                        //add a sermicolon
                        newSearchFolders += path + ";";
                    //erase the ';'
                    newSearchFolders = newSearchFolders.TrimEnd(';');
                    //for every folder...set them again
                    app.SetSearchFolders((int)swFileLocationType_e.swFileLocationsDocuments, newSearchFolders);

                    //calls the root document node, exportfilestructure
                    theDoc = ExportFileStructure(node, true, out closeReturnedDocWhenFinished);
                }
            }
            catch (Exception ex)
            {
                node.ResetWrittenStatus();
                app.SetUserPreferenceToggle(UseInternalResolvedValueToggle, false);
                swApp.Exit();
                swApp = null;
                throw ex;
            }

            // The root document is closed only if this export opened it and the user does not keep
            // documents open.
            if (theDoc != null && !Settings.OpenCreatedDocumentsAfterExport && closeReturnedDocWhenFinished)
                app.CloseDoc(theDoc.GetPathName());

            // Clears the written flags so the next export processes every node again.
            node.ResetWrittenStatus();
            
            //sets search folders to old folders
            app.SetSearchFolders((int)swFileLocationType_e.swFileLocationsDocuments, oldSearchFolders);
            //turns the internal values preference back off
            app.SetUserPreferenceToggle(UseInternalResolvedValueToggle, false);

            if (!Settings.OpenCreatedDocumentsAfterExport)
            {
                swApp.Exit();
                swApp = null;
            }
        }

        /// <summary>
        /// Returns every configuration of the node with parents after their children. Each root is
        /// walked depth-first with a stack, and each popped item is inserted at the front, so a
        /// parent always ends up later in the list than anything below it. For example, root A with
        /// children B and C pops A, C, B and yields B, C, A.
        /// </summary>
        private List<Configuration> GetNodeConfigurationsInOrder(DocumentNode node)
        {
            //the list of configurations in the node
            List<Configuration> list = new List<Configuration>();
            //for each configuration in the node
            foreach (Configuration config in node.Configurations())
            {
                //if the configuration parent is null
                if (config.ParentConfiguration == null)
                {
                    //set a stack of configurations
                    Stack<Configuration> stack = new Stack<Configuration>();
                    //add the configuration to the stack
                    stack.Push(config);

                    //while the configuration stack is greater than zero
                    while (stack.Count > 0)
                    {
                        //returns configuration from the collection
                        Configuration item = stack.Pop();
                        //adds the copnfiguration to the list at index zero
                        list.Insert(0, item);

                        //For every configuration in the childconfiguration
                        foreach (Configuration child in item.ChildConfigurations)
                            //add the child configuration to the stack
                            stack.Push(child);
                    }
                }
            }
            //returns the list of configurations
            return list;
        }

        /// <summary>
        /// Turns the SOLIDWORKS load-error bit flags into text. Several set flags are joined with
        /// two spaces, and 0 has its own message. Flags without a message here give an empty
        /// string.
        /// </summary>
        private static string GetReadableSWOpenErrorCode(int openError)
        {
            string requiredMessage = "";
            if (openError == 0)
                return Application.Current.FindResource("There was no error opening.").ToString();
            if ((openError & (int)swFileLoadError_e.swGenericError) != 0)
                requiredMessage += Application.Current.FindResource("There was a generic SOLIDWORKS error.").ToString();
            if ((openError & (int)swFileLoadError_e.swFileNotFoundError) != 0)
            {
                if (requiredMessage != "")
                    requiredMessage += "  ";
                requiredMessage += Application.Current.FindResource("The file was not found.").ToString();
            }
            if ((openError & FileWithSameTitleAlreadyOpenError) != 0)
            {
                if (requiredMessage != "")
                    requiredMessage += "  ";
                requiredMessage += Application.Current.FindResource("A file with the same name was already open.").ToString();
            }
            if ((openError & EncryptedFileError) != 0)
            {
                if (requiredMessage != "")
                    requiredMessage += "  ";
                requiredMessage += Application.Current.FindResource("The file is encrypted.").ToString();
            }
            return requiredMessage;
        }

        /// <summary>
        /// Opens the node's document, or uses it if it is already open. Returns the opened ModelDoc.
        /// </summary>
        private ModelDoc2 OpenDoc(DocumentNode node, out bool closeWhenFinished)
        {
            //sets models and error value
            ModelDoc2 doc = null;
            int openError = 0;
            int warning = 0;
            closeWhenFinished = true;
            // Ensures SaveAsNewPath ends with a separator so the file name can be appended
            // directly.
            if (!(node.SaveAsNewPath.EndsWith("\\") || node.SaveAsNewPath.EndsWith("/")))
                node.SaveAsNewPath += "\\";
            string filepath = node.IsExistingDocument ? node.ExistingFullPath : node.SaveAsNewPath + node.Filename;
            // Parts and assemblies open silently and lightweight. Drawings open silently only.
            int option = (int)swOpenDocOptions_e.swOpenDocOptions_Silent;
            if (!node.IsDrawing)
                option += LoadLightweightOpenOption;
            doc = swApp.TheApp.GetOpenDocument(filepath);
            if (doc == null)
                doc = swApp.TheApp.OpenDoc6(filepath, NodeType(node), option, "", ref openError, ref warning);
            else
                closeWhenFinished = false;
            // A failed open becomes an exception carrying the decoded load-error flags.
            if (doc == null)
                throw new ExistingDocumentFailedToOpenException(string.Format(Application.Current.FindResource("Could not open document {0} to add references. Reason: {1}").ToString(),
                    filepath, GetReadableSWOpenErrorCode(openError)));
            return doc;
        }

        /// <summary>
        /// Sets the search folder path for missing documents
        /// </summary>
        /// <param name="node"></param>
        private void SetSearchFolderPathForMissingDocuments(DocumentNode node)
        {
            // this line is needed to store the document paths in case new locations are added
            Dictionary<string, bool> docFilePathDict = new Dictionary<string, bool>();
            SwDmDocumentOpenError docOpenErrorStatus;
            SwDMApplication swdmApp;
            ISwDMDocument swDMDoc;

            // get all the child document names in this assembly and this way
            // the folders are available to search in
            foreach (DocumentNode child in node.GetChildComponent())
            {       /* 
                   COmments: It's going to get important to store the document paths
                   so that when new locations are added, all the parent is still searched.
                  */
                bool isNewDoc = child.IsSaveAsNewDoc;
                if (isNewDoc)
                {
                    // create the new search folder path
                    string folderPath = Path.GetDirectoryName(child.SaveAsNewPath + child.Filename);
                    if (!SearchFolderPaths.Contains(folderPath))
                    {
                        // A drive root such as "C:\" is trimmed to "C:" before it is stored. The
                        // Contains check above compares the untrimmed form, so a root folder can
                        // be added more than once.
                        if (folderPath.EndsWith(":\\"))
                        {
                            int index = folderPath.IndexOf(':');
                            folderPath = folderPath.Remove(index + 1);
                        }
                        SearchFolderPaths.Add(folderPath);
                    }
                }

                docFilePathDict.Add(child.ExistingFullPath, isNewDoc);
            }
            // fetch the Doc Mgr doc
                // instantiate the app
                swdmApp = ((SwDMClassFactory)Activator.CreateInstance(
                                    Marshal.GetTypeFromCLSID(
                                        new Guid("00AB5D8D-2B8F-416B-9761-92FACC8872BE")))).GetApplication(
                                            SwVersion.SwDocumentManagerLicenseKey());
            // Reads the references of the copied assembly through the Document Manager, without
            // opening it in SOLIDWORKS.
            swDMDoc = swdmApp.GetDocument(node.SaveAsNewPath + node.Filename,
                SWDocumentImporter.GetDocumentType(node.SaveAsNewPath + node.Filename),
                true, out docOpenErrorStatus);
            
            if (swDMDoc != null)
            {
                ISwDMDocument5 swDocMgr5 = swDMDoc as ISwDMDocument5;
                SwDMSearchOption swdmOption = swdmApp.GetSearchOptionObject();
                // The previous filter value is read but never put back, so the search option keeps
                // the all-references filter after this call.
                int docFilters = swdmOption.SearchFilters;
                swdmOption.SearchFilters = AllReferencesSearchFilter;

                if (swDocMgr5 != null)
                {
                    object objs, objWarnings;
                    // get the references for this document
                    objs = swDocMgr5.GetAllExternalReferences2(swdmOption, out objWarnings);
                    if (objs != null)
                    {
                        string[] documentReferences = (string[])objs;
                        bool missingReferencePathsAreNew = true;
                        foreach (string reference in documentReferences)
                        {
                            // for every document reference in this document that is not found
                            // find which parent document that this document belongs to and whether or
                            // not it is a new reference
                            if (!File.Exists(reference.ToLowerInvariant()))
                            {
                                //if the document has a reference not found
                                string fileName = Path.GetFileName(reference);
                                foreach (KeyValuePair<string, bool> child in docFilePathDict)
                                {
                                    string childDocName = Path.GetFileName(child.Key);
                                    if (String.Equals(fileName, childDocName, StringComparison.CurrentCultureIgnoreCase)
                                        && !child.Value)
                                    {
                                        missingReferencePathsAreNew = false;
                                        string folderPath = Path.GetDirectoryName(child.Key);
                                        if (SearchFolderPaths.Contains(folderPath))
                                        {
                                            break;
                                        }

                                        if (folderPath.EndsWith(":\\"))
                                        {
                                            int index = folderPath.IndexOf(':');
                                            folderPath = folderPath.Remove(index + 1);
                                        }
                                        SearchFolderPaths.Add(folderPath);
                                        break;
                                    }
                                }
                            }
                        }
                        // If no missing reference matched an existing child, the assembly's
                        // original folder is searched instead.
                        if (missingReferencePathsAreNew)
                        {
                            string assemblyFolderPath = Path.GetDirectoryName(node.ExistingFullPath);
                            if (!SearchFolderPaths.Contains(assemblyFolderPath))
                            {
                                if (assemblyFolderPath.EndsWith(":\\"))
                                {
                                    int index = assemblyFolderPath.IndexOf(':');
                                    assemblyFolderPath = assemblyFolderPath.Remove(index + 1);
                                }
                                SearchFolderPaths.Add(assemblyFolderPath);
                            }
                        }
                    }
                }
                swDMDoc.CloseDoc();
            }
        }

        /// <summary>
        /// Copies all documents when Save As new was selected.
        /// </summary>
        private bool CopyDocuments(DocumentNode node)
        {
            if (swApp == null)
                return false;

            string warning = "";
            string error = "";
            // Virtual nodes are never copied. Children are still visited below, because nested
            // subassemblies may be saved as new.
            if (!node.IsVirtual && node.IsSaveAsNewDoc)
            {
                if (!(node.SaveAsNewPath.EndsWith("\\") || node.SaveAsNewPath.EndsWith("/")))
                    node.SaveAsNewPath += "\\";
                string newPath = node.SaveAsNewPath + node.Filename;
                int copyStatus = swApp.TheApp.ICopyDocument(node.ExistingFullPath, newPath, CopyDocOptionsNone, ref warning, ref error, CopyDocDisableUI);

                //remove read only from this file that has just been copied
                if (File.Exists(newPath))
                {
                    // The read-only flag is cleared so the copy can be opened and saved later.
                    File.SetAttributes(newPath, File.GetAttributes(newPath) & ~FileAttributes.ReadOnly);
                }

                // The copy status is checked only after the read-only flag is cleared. A file
                // already at the new path is unlocked even when the copy failed.
                if (copyStatus == CopyDocResultNotCopied)
                {
                    MessageBox.Show(Application.Current.FindResource("Please close all of the SOLIDWORKS files before exporting.").ToString());
                    return false;
                }

                // We need to call this after the file has been copied/saved as new so that the newly copied
                // document is opened to attempt to find missing references.
                if (node.IsAssembly)
                    SetSearchFolderPathForMissingDocuments(node);
            }

            // Call even if !isSaveAsNewDoc since there could still be subassemblies saved as new.
            if (node.IsAssembly)
                foreach (DocumentNode child in node.GetChildComponent())
                    if (!CopyDocuments(child))
                        return false;

            return true; // copy succeeded
        }

        /// <summary>
        /// Returns the ModelDoc if chosen, else null.
        /// </summary>
        private ModelDoc2 ExportFileStructure(DocumentNode node, bool returnUnchangedExistingNodes, out bool closeReturnedDocWhenFinished)
        {
            closeReturnedDocWhenFinished = false;
            if (swApp == null)
                return null;

            // A node already written during this export is only opened again and not rebuilt.
            // Unchanged existing documents are also only opened, but only when the caller wants
            // them returned.
            if (node.HasBeenWritten || (node.IsExistingDocument && !node.ThisExistingNodeOrChildContainsChanges && returnUnchangedExistingNodes))
                //Returns an existing, unchanged document.            
                return OpenDoc(node, out closeReturnedDocWhenFinished);

            // Existing documents with no changes in themselves or their children are left alone,
            // and nothing is returned for them.
            if (node.IsExistingDocument && !node.ThisExistingNodeOrChildContainsChanges)
                return null;

            if (node.IsMissingComponent || node.IsVirtual)
                return null; //Return nothing when we hit an unresolved missing document or a virtual comp.

            //if the node is old and hasnt been changed
            if (!node.IsVirtual && node.IsExistingDocument && !node.ThisExistingNodeContainsChanges)
            {
                foreach (DocumentNode child in node.ConfigurationChildren())
                {
                    if (child.ThisExistingNodeOrChildContainsChanges)
                    {
                        bool childClose = true;
                        ModelDoc2 childDoc = ExportFileStructure(child, false, out childClose);
                        if (childDoc != null && !Settings.OpenCreatedDocumentsAfterExport && childClose)
                            swApp.TheApp.CloseDoc(childDoc.GetPathName());
                    }
                }    
                //Return an existing, unchanged document.  
                ModelDoc2 returnDoc = null;
                if (returnUnchangedExistingNodes)
                    returnDoc = OpenDoc(node, out closeReturnedDocWhenFinished);
                return returnDoc;
            }

            SolidWorksIOHelper.SendStatusUpdate(string.Format(Application.Current.FindResource("Exporting {0}").ToString(), node.Filename));

            ModelDoc2 theDoc = null;
            closeReturnedDocWhenFinished = true;
            // A node that is neither existing nor saved as new is created from its template at the
            // target path. Any file already at that path is deleted first, and an open document at
            // that path stops the export, since it cannot be overwritten.
            if (!node.IsExistingDocument && !node.IsSaveAsNewDoc)
            {
                if (swApp.TheApp.GetOpenDocument(node.SaveAsNewPath + node.Filename) != null)
                    throw new DocumentFailedToOverwriteException(string.Format(Application.Current.FindResource("Could not overwrite document {0} because file is open in SOLIDWORKS.").ToString(),
                        (node.SaveAsNewPath + node.Filename)) + "\n\n" + Application.Current.FindResource("Please close all open documents that you want to overwrite and retry export."));
                if (DocumentExistsOnDisk(node))
                {
                    try
                    {
                        File.Delete(node.SaveAsNewPath + node.Filename);
                    }
                    catch(Exception e)
                    {
                        throw new DocumentFailedToOverwriteException(string.Format(Application.Current.FindResource("Could not overwrite document {0} because: {1}").ToString(), (node.SaveAsNewPath + node.Filename), e.Message));
                    }
                }
                if (!node.IsSaveAsNewDoc)
                    theDoc = swApp.TheApp.INewDocument2(node.Template.TemplatePath, (int)swDwgPaperSizes_e.swDwgPaperA4size, 0, 0);

                int errors = 0;
                int warnings = 0;
                if (!theDoc.Extension.SaveAs(node.SaveAsNewPath + node.Filename,
                                     (int)swSaveAsVersion_e.swSaveAsCurrentVersion,
                                     (int)swSaveAsOptions_e.swSaveAsOptions_Silent,
                                     null, ref errors, ref warnings))
                    throw new DocumentExportException(string.Format(Application.Current.FindResource("Failed to save {0}. Please ensure this file is not write-protected.").ToString(), (node.SaveAsNewPath + node.Filename)));
            }
            else
                theDoc = OpenDoc(node, out closeReturnedDocWhenFinished);

            // Holds the name of an active SpeedPak configuration so it can be reactivated after
            // saving. While editing, the parent configuration is shown instead.
            string speedPakExpectedConfiguration = "";
            SolidWorks.Interop.sldworks.Configuration theDocActiveConfiguration = theDoc.IGetActiveConfiguration();
            if (theDocActiveConfiguration != null)
            {
                if (theDocActiveConfiguration.IsSpeedPak())
                {
                    speedPakExpectedConfiguration = theDocActiveConfiguration.Name;
                    SolidWorks.Interop.sldworks.Configuration parent = theDocActiveConfiguration.GetParent();
                    if (parent != null)
                        // Work around SOLIDWORKS crashing when looking at configurations of SP.
                        theDoc.ShowConfiguration2(parent.Name);
                }
            }



            /**
             * START CONFIGURATION PROCESSING
             */
            if (node.IsPart || node.IsAssembly)
            {
                // Create configurations for the Part and Assembly
                TreehouseModel.HashSet<string> thedocConfigurations = new TreehouseModel.HashSet<string>();
                string[] thedocConfigs = theDoc.GetConfigurationNames() as string[];
                if (thedocConfigs != null)
                    foreach (string configName in thedocConfigs)
                        thedocConfigurations.Add(configName);

                // we only add configurations that don't exist (or the document doesn't have)
                // when we do this, we need to check if the parent of that configuration
                // exists
                foreach (Configuration config in node.Configurations())
                {
                    if (thedocConfigurations.Contains(config.Name))
                        continue;

                    // overwriting/adding a new config
                    string parentConfigurationName = thedocConfigurations.Contains(config.ParentConfigurationName) ? config.ParentConfigurationName : "";

                    theDoc.ConfigurationManager.AddConfiguration(config.Name,
                        "", "", 0, parentConfigurationName, "");
                }

                // Delete configurations that are no longer in the current swinst
                foreach (string configName in thedocConfigurations)
                {
                    if (!node.ContainsConfiguration(configName))
                    {
                        // Cannot delete active configuration, switch configurations if it is the active one first
                        if (theDoc.IGetActiveConfiguration().Name == configName)
                        {
                            // SolidWorks deletes all references if a node is deleted even if they're not children.
                            theDoc.ShowConfiguration2(node.ActiveConfiguration);
                        }
                        // deleting config will not delete child configs - SOLIDWORKS will use parent
                        theDoc.DeleteConfiguration2(configName);
                    }
                }
            }



            /**
             * START ASSEMBLY PROCESSING
             */
            if (node.IsAssembly)
            {
                // empty this doc, or check it for existing components to delete/replace
                // go over all child documents to export and add them to 'theDoc' AssemblyDoc
                AssemblyDoc theAssemblyDoc = theDoc as AssemblyDoc;
                if (theAssemblyDoc == null)
                    throw new DocumentExportException(string.Format(Application.Current.FindResource("File {0} opened as something other than an assembly.").ToString(), node.Filename));

                // GetRootComponent doesn't crash SOLIDWORKS like Component .GetParent() does
                List<Configuration> configsInOrder = GetNodeConfigurationsInOrder(node);
                // The root component name is used as the suffix of the component selection IDs, in
                // the form name@root.
                string rootComponentName = (theDoc.ConfigurationManager.ActiveConfiguration.GetRootComponent() as Component).Name2;

                //
                // START SAVE-AS-NEW COMPONENT REPLACEMENT
                //
                if (node.ActiveConfiguration != null)
                {
                    // replace every child that was saved as new with its new file
                    foreach (ChildComponent child in node.GetConfiguration(node.ActiveConfiguration).ChildComponents())
                    {
                        // Child documents saved as new are swapped for their copies in the active
                        // configuration, and the copy's configuration is kept.
                        if (child.Document.IsSaveAsNewDoc && theDoc.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                        {
                            string full = child.Document.Name2 + "@" + rootComponentName;
                            if (theDoc.Extension.SelectByID2(full, "COMPONENT", 0, 0, 0, false, 0, null, 0))
                                theAssemblyDoc.ReplaceComponents(child.Document.SaveAsNewPath + child.Document.Name + child.Document.Extension, child.ConfigurationName, true, true);
                        }
                    }
                    //
                    // END SAVE-AS-NEW COMPONENT REPLACEMENT
                    //
                }

                // Remove children from the current SOLIDWORKS document if they've been
                // deleted in Treehouse
                DeleteRemovedComponentsFromExistingDocument(node, theDoc, theAssemblyDoc);


                // Create/update children
                foreach (DocumentNode childClass in node.NonDrawingChildren())
                {
                    if (!childClass.IsVirtual && !childClass.IsMissingComponent)
                    {
                        // If assembly is new, or child is instanced in this assembly, create/update it.  There is no particular reason why
                        // we can't always create/update a new child, but there are performance implications.
                        if (node.DoConfigurationsContainNewInstancesOfDocument(childClass) || node.IsSaveAsNewDoc || !childClass.IsExistingDocument || childClass.ThisExistingNodeOrChildContainsChanges)
                        {
                            //Recursion
                            bool childClose = false;
                            ModelDoc2 childDoc = ExportFileStructure(childClass, true, out childClose);

                            // Essentially: if we failed to export the child, throw an exception
                            if (childDoc == null)
                                throw new DocumentExportException(string.Format(Application.Current.FindResource("Unable to create model for {0}.").ToString(), childClass.Filename));

                            // Existing children are added from their current path, and new ones
                            // from the path they were just saved to.
                            string childDocPath = (childClass.IsExistingDocument ? childClass.ExistingFullPath : childClass.SaveAsNewPath + childClass.Filename);

                            List<string> newlyAdded = new List<string>();

                            // The first configuration that is not SpeedPak adds the components.
                            // Later configurations only reselect those components by name and set
                            // their suppression, because the assembly holds one set of component
                            // instances shared by all configurations.
                            bool isMainDoc = true;
                            foreach (Configuration config in configsInOrder)
                            {
                                // SpeedPak configurations are skipped, so components are never
                                // added or edited while one of them is active.
                                if (config.IsSpeedPak)
                                    continue;
                                //Because we cannot add or remove configurations, we will ensure our configuration list is in
                                //the proper order: all documents children are newly added, and all configurations are created.
                                //If we are creating the first document's components, we will add new components to this assembly for every configuration.
                                //Else, we will set their configuration properties for every configuration and suppress state.
                                theDoc.ShowConfiguration2(config.Name);  //Gets around SW bug for parts.

                                if (isMainDoc)
                                {
                                    foreach (ChildComponent com in config.ChildComponentsForDocument(childClass))
                                    {
                                        if (com.NewInstanceCount >= 1)
                                        {
                                            for (int i = 0; i < com.NewInstanceCount; ++i)
                                            {
                                                // Activates the assembly by its current path when
                                                // it is not visible, so components are added to it.
                                                if (!theDoc.Visible)
                                                    swApp.TheApp.ActivateDoc(theDoc.GetPathName());

                                                Component2 componentToExport = theAssemblyDoc.AddComponent4(childDocPath, com.ConfigurationName, 0, 0, 0);

                                                if (componentToExport == null)
                                                    throw new DocumentExportException(string.Format(Application.Current.FindResource("Could not add {0} as a component of {1}.").ToString(), childClass.Filename, node.Filename));
                                                // Rebuilds after each add so the new component
                                                // exists in the model before its suppression state
                                                // is set.
                                                theAssemblyDoc.ForceRebuild2(true);
                                                // Records the name SOLIDWORKS gave the new instance.
                                                // Later configurations select the component by this
                                                // name joined with the root component name.
                                                newlyAdded.Add(componentToExport.Name2);
                                                // The first NewSuppressedCount instances get
                                                // suppression state 0 and the rest get state 1. For
                                                // example, 3 instances with NewSuppressedCount 1 set
                                                // states 0, 1, 1.
                                                if (i < com.NewSuppressedCount)
                                                    componentToExport.SetSuppression2(0);
                                                else
                                                    componentToExport.SetSuppression2(1);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Counts through newlyAdded in the same order the components
                                    // were added for the first configuration. This only lines up
                                    // because every configuration yields its child components for
                                    // this document in the same order with the same instance
                                    // counts.
                                    int addedIndex = 0;
                                    foreach (ChildComponent com in config.ChildComponentsForDocument(childClass))
                                    {
                                        if (com.NewInstanceCount >= 1)
                                        {
                                            for (int i = 0; i < com.NewInstanceCount; ++i)
                                            {
                                                // Stops once every component added for the first
                                                // configuration has been handled, so a configuration
                                                // that asks for more instances than were added never
                                                // indexes past the end of the list.
                                                if (addedIndex >= newlyAdded.Count)
                                                    break;

                                                string currentNewName = newlyAdded[addedIndex++] + "@" + rootComponentName;
                                                if (!theDoc.Extension.SelectByID2(currentNewName, "COMPONENT", 0, 0, 0, false, 0, null, 0))
                                                    throw new DocumentExportException(Application.Current.FindResource("Failed to select an added component.").ToString());
                                                // Uses the same split as the adding pass, so the
                                                // first NewSuppressedCount instances of each child
                                                // component get state 0 in this configuration as
                                                // well.
                                                if (i < com.NewSuppressedCount)
                                                    theAssemblyDoc.CompConfigProperties4(0, 0, true, true, com.ConfigurationName, false);
                                                else
                                                    theAssemblyDoc.CompConfigProperties4(1, 0, true, true, com.ConfigurationName, false);
                                            }
                                        }
                                    }
                                }

                                isMainDoc = false;
                            }

                            if (!Settings.OpenCreatedDocumentsAfterExport && childClose)
                                swApp.TheApp.CloseDoc(childDoc.GetPathName());
                        }
                    }
                }
            }
            /**
             * END ASSEMBLY PROCESSING
             */


            if (!node.IsExistingDocument || node.ExistingPropertyChanged)
            {
                // Properties are written only for new documents or when an existing property
                // changed, so unchanged documents keep their own properties.
                UpdateCustomAndDefaultProperties(node, theDoc); // add new properties
            }

            int modelSaveErrors = 0;
            int modelSaveWarnings = 0;

            if (!theDoc.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref modelSaveErrors, ref modelSaveWarnings))
                throw new DocumentExportException(string.Format(Application.Current.FindResource("Failed to save {0}. Please ensure this file is not write-protected.").ToString(), theDoc.GetPathName()));

            // Marks the node written so later visits through other parents only open it, which
            // keeps a shared document from being rebuilt twice.
            node.HasBeenWritten = true;

            #region Export Drawings
            #region Drawings
            bool didEnterDrawingLoop = false;
            if (node.IsPart || node.IsAssembly)
            {
                foreach (Configuration config in node.Configurations())
                {
                    bool first = true;
                    // Each drawing is attached while its configuration is active.
                    // ShowConfiguration2 runs once per configuration, and only if that
                    // configuration has drawings.
                    foreach (DocumentNode child in config.Drawings)
                    {
                        if (first)
                        {
                            theDoc.ShowConfiguration2(config.Name);
                            first = false;
                        }
                        didEnterDrawingLoop = true;
                        bool childClose = false;

                        IModelDoc2 childDoc = ExportFileStructure(child, true, out childClose);
                        DrawingDoc drawingDoc = childDoc as DrawingDoc;
                        if (drawingDoc == null)
                            throw new DocumentExportException(String.Format(Application.Current.FindResource("Failed to open drawing {0}.").ToString(), child.Filename));
                        bool inserted = false;
                        // A sheet that already has views decides the insert mode. If any sheet has
                        // views, the model goes into the predefined views. Otherwise standard
                        // third-angle views are created.
                        foreach (object sheetNameObject in (object[])drawingDoc.GetSheetNames())
                        {
                            string sheetName = sheetNameObject as string;
                            drawingDoc.ActivateSheet(sheetName);
                            Sheet sheet = (Sheet)drawingDoc.GetCurrentSheet();
                            object[] views = (object[])sheet.GetViews();
                            if (views != null && views.Length > 0)
                            {
                                inserted = true;
                                break;
                            }
                        }
                        if (inserted)
                            drawingDoc.InsertModelInPredefinedView(theDoc.GetPathName());
                        else
                            drawingDoc.Create3rdAngleViews2(theDoc.GetPathName());

                        int saveErrors = 0;
                        int saveWarnings = 0;
                        if (!childDoc.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref saveErrors, ref saveWarnings))
                            throw new DocumentExportException(string.Format(Application.Current.FindResource("Failed to save drawing {0}.").ToString(), child.Filename));

                        // Only close if it was opened in this thread and the user disallowed us to keep the drawings open.
                        if (!Settings.OpenCreatedDocumentsAfterExport && childClose)
                            swApp.TheApp.CloseDoc(childDoc.GetPathName());
                    }
                }
            }
            #endregion

            // speedpak config determination is inconsistent, causing the drawing to be slow and in unexpected configuration
            // by setting the config as soon as it is saved will keep everything proper
            bool setSpeedPakConfiguration = !string.IsNullOrEmpty(speedPakExpectedConfiguration);
            if (theDoc != null && setSpeedPakConfiguration)
            {
                // Looks up the SpeedPak configuration and then shows it, so the document is saved
                // with that configuration active.
                theDoc.IGetConfigurationByName(speedPakExpectedConfiguration);
                theDoc.ShowConfiguration2(speedPakExpectedConfiguration);
            }

            // Saves again only when drawings or a SpeedPak switch changed the document after the
            // first save.
            if (didEnterDrawingLoop || setSpeedPakConfiguration)
                theDoc.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref modelSaveErrors, ref modelSaveWarnings);
            #endregion

            //Return the ModelDoc to be used in a higher node up the tree.
            return theDoc;
        }

        private static void DeleteRemovedComponentsFromExistingDocument(DocumentNode node, ModelDoc2 theDoc, AssemblyDoc assem)
        {
            if (node == null && !node.ChangedSinceSave)
                return;

            if (theDoc == null || assem == null)
                return;

            // Walks only the top-level components of the assembly and deletes each one that the
            // active configuration of the node no longer lists.
            object[] components = (object[])assem.GetComponents(true);
            if (components == null)
                return;

            foreach (object component in components)
            {
                bool componentExistsInNode = false;
                Component2 swComponent = component as Component2;

                // A SpeedPak active configuration has its child list read from its parent
                // configuration.
                string activeConfig = node.ActiveConfiguration;
                if (node.GetConfiguration(activeConfig).IsSpeedPak)
                    activeConfig = node.GetConfiguration(activeConfig).ParentConfigurationName;

                foreach (ChildComponent cc in node.GetConfiguration(activeConfig).ChildComponents())
                {
                    if (cc.Document.IsExistingDocument || cc.Document.IsSaveAsNewDoc)
                    {
                        if (!cc.Document.IsVirtual)
                        {
                            // Non-virtual children are matched by file name without extension
                            // against the component's path.
                            if (System.IO.Path.GetFileNameWithoutExtension(swComponent.GetPathName()) != cc.Document.Name)
                                continue;

                            componentExistsInNode = true;
                            break;
                        }
                        else if (swComponent.IsVirtual)
                        {
                            // Virtual components are matched by the text before the first '^' in
                            // both names. Both names must contain '^', otherwise Substring is
                            // given a negative length and throws.
                            string asmName = swComponent.Name2;
                            string firstPartName = asmName.Substring(0, asmName.IndexOf('^'));
                            string childName = cc.Document.Name2;
                            string secondPartName = childName.Substring(0, childName.IndexOf('^'));
                            if (firstPartName == secondPartName)
                            {
                                componentExistsInNode = true;
                                break;
                            }
                        }
                    }
                }

                if (!componentExistsInNode)
                {
                    string rootComponentName = (theDoc.ConfigurationManager.ActiveConfiguration.GetRootComponent() as Component).Name2;
                    string full = swComponent.Name2 + "@" + rootComponentName;

                    // Deletes with the absorbed option, which also removes features absorbed into
                    // the component.
                    if (theDoc.Extension.SelectByID2(full, "COMPONENT", 0, 0, 0, false, 0, null, 0))
                        theDoc.Extension.DeleteSelection2((int)swDeleteSelectionOptions_e.swDelete_Absorbed);
                }
            }
        }

        /// <summary>
        /// Updates custom properties from the Treehouse model.
        /// </summary>
        private void UpdateCustomAndDefaultProperties(DocumentNode node, ModelDoc2 doc)
        {
            // Deletes every property in the "Default" manager, because Add2 does not overwrite a
            // property that already exists.
            CustomPropertyManager defaultPropMgr = doc.Extension.CustomPropertyManager["Default"];
            object defaultPropNames = defaultPropMgr.GetNames();
            if (defaultPropNames != null)
            {
                foreach (string propName in (string[])defaultPropNames)
                {
                    // warning: when using add2, SOLIDWORKS will not add if a property already exists
                    // should one of the properties in the dropdown already exist, it will just add the property of the same name
                    defaultPropMgr.Delete(propName);
                }
            }

            // this is the only place where below happens
            CustomPropertyManager customPropertyMgrForCurrentConfig = doc.Extension.CustomPropertyManager[""];
            // delete all custom properties and configuration specific properties
            object customPropNames = customPropertyMgrForCurrentConfig.GetNames();
            if (customPropNames != null)
                foreach (string propName in (string[])customPropNames)
                    customPropertyMgrForCurrentConfig.Delete(propName);


            foreach (CustomProperty cp in node.CustomProperties)
            {
                swCustomInfoType_e cpType = GetSWPropertyType(cp.PropertyType);
                string value = cp.StringValue;
                if (cp is CustomStringProperty)
                {
                    CustomStringProperty csp = cp as CustomStringProperty;
                    // A linked string property writes its link text instead of its value.
                    value = (csp.LinkedTo == "" ? csp.StringValue : csp.LinkedTo);
                }
                // The SOLIDWORKS API will set the value to empty if the type or value is unknown (otherwise you can't remove properties)
                customPropertyMgrForCurrentConfig.Add2(cp.PropertyName, (int)cpType, value);
            }

            doc.SummaryInfo[(int)swSummInfoField_e.swSumInfoAuthor] = node.DefaultProperties.author;
            doc.SummaryInfo[(int)swSummInfoField_e.swSumInfoComment] = node.DefaultProperties.comments;
            doc.SummaryInfo[(int)swSummInfoField_e.swSumInfoKeywords] = node.DefaultProperties.keywords;
            doc.SummaryInfo[(int)swSummInfoField_e.swSumInfoSubject] = node.DefaultProperties.subject;
            doc.SummaryInfo[(int)swSummInfoField_e.swSumInfoTitle] = node.DefaultProperties.title;

            // Drawings have no configurations, so only the document-level and summary properties
            // are written for them.
            if (node.DocumentTypeEnum == DocumentTypeEnum.Drawing)
                return;
            
            foreach (Configuration config in node.Configurations())
            {
                // Each configuration's properties are cleared and rewritten the same way as the
                // document-level properties.
                CustomPropertyManager configPropMgr = doc.IGetConfigurationByName(config.Name).CustomPropertyManager;
                // delete properties in the doc which aren't in the node
                object propNames = configPropMgr.GetNames();
                if (propNames != null)
                {
                    foreach (string propName in (string[])propNames)
                    {
                        // warning: when using add2, SOLIDWORKS will not add if a property already exists
                        // should one of the properties in the dropdown already exist, it will just add the property of the same name
                        configPropMgr.Delete(propName);
                    }
                }

                foreach (CustomProperty cp in config.CustomProperties)
                {
                    swCustomInfoType_e cpType = GetSWPropertyType(cp.PropertyType);
                    string value = cp.StringValue;
                    if (cp is CustomStringProperty)
                    {
                        CustomStringProperty csp = cp as CustomStringProperty;
                        value = (csp.LinkedTo == "" ? csp.StringValue : csp.LinkedTo);
                    }
                    // The SOLIDWORKS API will set the value to empty if the type or value is unknown (otherwise you can't remove properties)
                    configPropMgr.Add2(cp.PropertyName, (int)cpType, value);
                }
            }
        }

        private swCustomInfoType_e GetSWPropertyType(CustomProperty.PropertyTypes type)
        {
            // Any type not listed here maps to unknown. SOLIDWORKS then stores an empty value for
            // the property.
            swCustomInfoType_e result = swCustomInfoType_e.swCustomInfoUnknown;
            switch (type)
            {
                case CustomProperty.PropertyTypes.Date:
                    result = swCustomInfoType_e.swCustomInfoDate;
                    break;
                case CustomProperty.PropertyTypes.Number:
                    result = swCustomInfoType_e.swCustomInfoNumber;
                    break;
                case CustomProperty.PropertyTypes.String:
                    result = swCustomInfoType_e.swCustomInfoText;
                    break;
                case CustomProperty.PropertyTypes.YesNo:
                    result = swCustomInfoType_e.swCustomInfoYesOrNo;
                    break;
            }
            return result;
        }
    }
}
