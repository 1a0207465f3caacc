/*
 * Turns task templates into concrete strings and places the generated PDFs. ParseScript fills
 * placeholders in a conversion script, and ParseOutputPath builds an output path from file data,
 * the current date and card variables. GetLatestVersions fetches newer vault versions of the
 * source files before conversion. AddFiles walks the converted files and calls Addfile for each
 * output. Addfile either copies the PDF outside the vault or queues it into one shared batch add;
 * AddFiles then commits that batch, records the new IDs, sets attributes and checks files in.
 * Every vault call goes through vault_.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

using Constants = SWPDFTaskAddIn.Task.Office2PDF.Util.Constants;

using EdmCallback6Impl = SWPDFTaskAddIn.Task.Office2PDF.Util.Callback.EdmCallback6Impl;
using EdmGetCallbackImpl = SWPDFTaskAddIn.Task.Office2PDF.Util.Callback.EdmGetCallbackImpl;
using EdmUnlockCallbackImpl = SWPDFTaskAddIn.Task.Office2PDF.Util.Callback.EdmUnlockCallbackImpl;
using SWPDFTaskAddIn.Task.Office2PDF.Util;
using EPDM.Interop.epdm;
using SWPDFTaskAddIn.Task.Office2PDF.Model;
using SWPDFTaskAddIn.Task.Office2PDF.UI;
using System.Runtime.Remoting.Lifetime;

namespace SWPDFTaskAddIn.Task.Office2PDF
{
    partial class PdfTaskExecutor
    {
        /// <summary>
        /// Dereferenced by every vault call here, so it must be assigned before any of these
        /// methods runs.
        /// </summary>
        private IEdmVault11 vault_;
        private IEdmTaskInstance instance;
        /// <summary>
        /// Plain text substitution: each key is replaced everywhere it occurs. The replacements run
        /// one after another on the updated script, so a substituted value that contains another
        /// key may be replaced again.
        /// </summary>
        private string ParseScript(string script, EdmTaskFileInfo file)
        {
            // The error-log folder and the instance GUID placeholder both take their values from
            // Logger, not from the file.
            Dictionary<String, String> replacements = new Dictionary<String, String>
            {
                ["<SourceFolderPath>"] = file.SourceFolderPath,
                ["<SourceFileName>"] = file.SourceFileName,
                ["[OutputPath]"] = file.OutputFilePath,
                ["[Sec_OutputPath]"] = file.SecOutputFilePath,
                ["[TempOutputPath]"] = file.TempOutputFilePath,
                ["[TempSecOutputPath]"] = file.TempSecOutputFilePath,
                ["<FileType>"] = file.GetFileType().ToString(),
                ["[TempErrorLogPath]"] = Logger.GetFolder(),
                ["<TaskInstanceGuid>"] = Logger.GetFileName(),
            };

            foreach (var item in replacements)
            {
                script = script.Replace(item.Key, item.Value);
            }

            return script;

        }

        /// <summary>
        /// Retrieve the latest versions of all the files
        /// </summary>
        private void GetLatestVersions(EdmCmd poCmd, List<EdmTaskFileInfo> files)
        {
            Logger.LogMsg("Getting latest versions of files, file count: " + files.Count, Logger.LogLevel.Info);


            // The utility is created even when no file turns out to need fetching.
            var getter = (IEdmBatchGet)vault_.CreateUtility(EdmUtility.EdmUtil_BatchGet);


            List<EdmSelItem> selItems = new List<EdmSelItem>();
            foreach (var info in files)
            {
                Logger.LogMsg("Get latest version of: " + info.SourceFileName, Logger.LogLevel.Info);
                // add the file to the selection
                IEdmFile5 file = (IEdmFile5)vault_.GetObject(EdmObjectType.EdmObject_File, info.SourceFileID);

                //check if local version is the same as the vault version                
                object localVersion = info.SourceParentFolderID;
                if (file.CurrentVersion != file.GetLocalVersionNo(ref localVersion))
                {
                    Logger.LogMsg("Current version is different from the one on the file server", Logger.LogLevel.Info);
                    EdmSelItem item = new EdmSelItem();
                    item.mlDocID = info.SourceFileID;
                    item.mlProjID = info.SourceParentFolderID;
                    // The same source file can appear more than once in the list, but it is
                    // selected only once.
                    if (selItems.FindIndex(i => i.mlDocID == info.SourceFileID) < 0)
                    {
                        selItems.Add(item);
                    }
                }
            }

            if (selItems.Count > 0)
            {
                EdmSelItem[] selArray = new EdmSelItem[selItems.Count];
                selArray = selItems.ToArray();
                // AddSelection takes the array by ref, which is why it is held in a local.
                getter.AddSelection((EdmVault5)vault_, ref selArray);

                // The tree must be built before GetFiles can transfer anything.
                getter.CreateTree(poCmd.mlParentWnd, 12);

                getter.GetFiles(poCmd.mlParentWnd, null);
                _ = getter.FileCount;
            }
        }

        /// <summary>
        /// Converts a path as specified in task save tab to actual path.
        /// </summary>
        /// <param name="fileId">The EDM file ID</param>
        /// <param name="folderId">The EDM folder ID</param>
        /// <param name="type">Script type (DWGDXFToPDF or Office2PDF)</param>
        /// <param name="path">Path to convert to actual path</param>
        private string ParseOutputPath(int fileId, int folderId, Constants.ScriptType type, string path)
        {
            string varName;
            IEdmFile5 file = (IEdmFile5)vault_.GetObject(EdmObjectType.EdmObject_File, fileId);
            FileInfo fileInfo = new FileInfo(file.GetLocalPath(folderId));
            Dictionary<String, String> replacements = new Dictionary<string, string>();

            replacements.Add("<FileExt>", fileInfo.Extension.TrimStart(new Char[] { '.' }));
            replacements.Add("<FileName>", Path.GetFileNameWithoutExtension(fileInfo.FullName));
            replacements.Add("<FileRev>", file.CurrentRevision);
            replacements.Add("<FileVer>", file.CurrentVersion.ToString());
            replacements.Add("<FileState>", file.CurrentState.Name.ToString());
            replacements.Add("<SourceFolderPath>", fileInfo.DirectoryName);
            replacements.Add("<RootFolder>", vault_.RootFolderPath);

            // The text between "<#" and "#>" is looked up as a value in dateFormatMap, and its key
            // is formatted with the current time. A format not in the map gives the default key.
            // The search restarts from the beginning after each replacement.
            int index = path.IndexOf("<#");
            while (index != -1)
            {
                int endIndex = path.IndexOf("#>", index);
                // An unclosed "<#" ends date handling and stays in the path as literal text.
                if (endIndex == -1)
                    break;
                string dateFmt = path.Substring(index + 2, endIndex - index - 2);
                int dateFmtKey = Constants.dateFormatMap.FirstOrDefault(x => x.Value == dateFmt).Key;
                string dateStr = OutputFileDetailsPage.gbFormatDateString(dateFmtKey, DateTime.Now);
                path = path.Replace("<#" + dateFmt + "#>", dateStr);
                index = path.IndexOf("<#");
            }
            foreach (var item in replacements)
            {
                path = path.Replace(item.Key, item.Value);
            }

            // Card variables are read through this enumerator for the "<%name%>" tokens below.
            IEdmEnumeratorVariable8 ipEnumVar = (IEdmEnumeratorVariable8)file.GetEnumeratorVariable("");

            // Each variable is read first without a configuration. If that returns null, it is
            // read again with "Model" for DWG/DXF scripts or "@" for others. A value that is still
            // null removes the token.
            index = path.IndexOf("<%");
            while (index != -1)
            {
                object varValue = "";
                if (index != -1)
                {
                    int closeIndex = path.IndexOf("%>", index);
                    varName = path.Substring(index + 2, closeIndex - index - 2);
                    ipEnumVar.GetVar(varName, "", out varValue); //assuming that the property is not part of configuration
                    if (varValue is null)
                        ipEnumVar.GetVar(varName, (type == Constants.ScriptType.DWGDXFToPDF) ? "Model" : "@", out varValue); //Hack: assuming properties part of configuraiton are only for dwg. Configuration passed is Model     
                    path = path.Replace("<%" + varName + "%>", (varValue == null) ? "": varValue.ToString());
                }
                index = path.IndexOf("<%");
            }
            ipEnumVar.CloseFile(false);

            // The extension is always appended, so template paths are written without it; a path
            // already ending in ".pdf" becomes ".pdf.pdf".
            path = path + ".pdf";
            return path;
        }

        /// <summary>
        /// Places one output file. Outside the vault it is copied directly. A new vault file is
        /// queued into batchAdd. An existing one is either replaced or checked out, overwritten and
        /// queued in selItems. Only the check-out path sets the ref IDs; queued adds get theirs
        /// from AddFiles after the commit.
        /// </summary>
        private void Addfile(IEdmTaskInstance instance, 
            IEdmBatchAdd batchAdd, 
            EdmCallback6Impl callback, 
            List<EdmSelItem> selItems, 
            string OutputFilename, 
            string OutputFilePath, 
            string TempOutputFilePath, 
            ref int OutputFileID, 
            ref int OutputFolderID)
        {
            string tempOutputName = Path.GetFileName(OutputFilePath);
            string tempPath = Path.GetFileName(TempOutputFilePath);

            // The temp file is given the output's file name, so the copy or queued add carries
            // that name. Example: temp "x123.pdf" with output "...\A.pdf" becomes
            // "<tempdir>\A.pdf". If the temp file is missing, only the local path changes.
            if (tempOutputName != tempPath)
            {
                string newTempPath = Path.Combine(Path.GetDirectoryName(TempOutputFilePath),
                    tempOutputName);
                if (File.Exists(TempOutputFilePath))
                {
                    File.Copy(TempOutputFilePath, newTempPath, true);
                    File.Delete(TempOutputFilePath);
                }
                TempOutputFilePath = newTempPath;
            }

            // Outside the vault root the PDF is copied over any existing file, after clearing its
            // attributes and creating the directory. The IDs stay 0.
            if (!IsFolderInVault(OutputFilePath))
            {
                if (File.Exists(OutputFilePath))
                {
                    File.SetAttributes(OutputFilePath, FileAttributes.Normal);
                }
                if (!Directory.Exists(Path.GetDirectoryName(OutputFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(OutputFilePath));
                }
                File.Copy(TempOutputFilePath, OutputFilePath, true);
                return;
            }

            // see if file already exists. If it does then we do not need to create the file only update it to a new version
            IEdmFile5 fileInVault = vault_.GetFileFromPath(OutputFilePath, out IEdmFolder5 parentFolder);

            // No vault record exists. A leftover local file at that path is made writable and
            // deleted, and a failed delete is ignored.
            if (fileInVault == null)
            {
                // check if there is some file in the corresponding path
                if (File.Exists(OutputFilePath))
                {
                    // if file is read only, remove it.
                    FileAttributes fileAttribute = File.GetAttributes(OutputFilePath);
                    if ((fileAttribute & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        fileAttribute &= ~FileAttributes.ReadOnly;
                        File.SetAttributes(OutputFilePath, fileAttribute);
                    }

                    try
                    {
                        File.Delete(OutputFilePath);
                    }
                    catch (Exception)
                    {
                    }
                }
                parentFolder = vault_.GetFolderFromPath(Path.GetDirectoryName(OutputFilePath));
                // A missing vault folder is added and committed through a separate batch right
                // away. This way it exists when the file is queued into batchAdd, which commits
                // only later in AddFiles.
                if (parentFolder == null)
                {

                    EdmFileInfo[] files = null;


                    IEdmBatchAdd folderAdd = vault_.CreateUtility(EdmUtility.EdmUtil_BatchAdd) as IEdmBatchAdd;

                    folderAdd.AddFolderPath(Path.GetDirectoryName(OutputFilePath), 0, 0, null, 0);
                    folderAdd.CommitAdd(0, ref files, 0, callback);
                    parentFolder = vault_.GetFolderFromPath(Path.GetDirectoryName(OutputFilePath));
                }
                // does the user have rights to do so
                if (parentFolder.HasRightsEx(8, 0))
                {
                    batchAdd.AddFileFromPath(TempOutputFilePath, parentFolder.ID);
                }
                else
                {
                    Logger.LogMsg("No rights to add files", Logger.LogLevel.Error);
                    return;
                }
            }
            else
            {
                // A local copy of the vault file is fetched first, so the attribute change below
                // has a file to act on.
                object buf = null;
                object buf2 = null;
                fileInVault.GetFileCopy(0, ref buf, ref buf2, 1, "");

                File.SetAttributes(OutputFilePath, FileAttributes.Normal);

                bool replaceDuplicateFiles = true;
                // A missing or empty task value keeps the default of replacing. Any other value is
                // cast to bool, and a cast failure propagates to AddFiles, which marks the file
                // failed.
                dynamic val = instance.GetValEx("Office2PDF_ReplaceDupe");
                if (val != null && !string.IsNullOrEmpty(val.ToString()))
                {
                    replaceDuplicateFiles = (bool)val;
                }

                if (replaceDuplicateFiles)
                {
                    // The old vault file is deleted and the PDF is queued as a new add, so its IDs
                    // come from the commit.
                    parentFolder.DeleteFile(0, fileInVault.ID, true);
                    batchAdd.AddFileFromPath(TempOutputFilePath, parentFolder.ID);
                }
                else
                {
                    // The ID is set before the lock check, so a checked-out file returns with its
                    // ID but without new content.
                    OutputFileID = fileInVault.ID;

                    if (fileInVault.IsLocked)
                    {
                        Logger.LogMsg(string.Format("File {0} could not be updated, the file is currently checked out!", OutputFilename), Logger.LogLevel.Error);
                        return;
                    }
                    // The file is checked out, overwritten locally and queued in selItems, so the
                    // unlock in AddFiles checks in the new content.
                    fileInVault.LockFile(parentFolder.ID, 0, 0);
                    File.Copy(TempOutputFilePath, OutputFilePath, true);
                    EdmSelItem item = new EdmSelItem();
                    item.mlDocID = fileInVault.ID;
                    OutputFileID = fileInVault.ID;
                    item.mlProjID = parentFolder.ID;
                    OutputFolderID = parentFolder.ID;
                    selItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Adds the generated PDFs to the vault and sets the file type
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="addRef">TRUE if we are only updating references. This will avoid the unlock of checked out files</param>
        /// <param name="files"></param>
        private void AddFiles(IEdmTaskInstance instance, bool addRef, ref List<EdmTaskFileInfo> files)
        {
            Logger.LogMsg("Adding files to vault", Logger.LogLevel.Info);

            IEdmBatchAdd batchAdd = vault_.CreateUtility(EdmUtility.EdmUtil_BatchAdd) as IEdmBatchAdd;
            IEdmBatchUnlock unlocker = vault_.CreateUtility(EdmUtility.EdmUtil_BatchUnlock) as IEdmBatchUnlock;
            var getter = vault_.CreateUtility(EdmUtility.EdmUtil_BatchGet);

            EdmCallback6Impl callback = new EdmCallback6Impl();
            EdmUnlockCallbackImpl unlockCallback = new EdmUnlockCallbackImpl();
            EdmGetCallbackImpl getCallback = new EdmGetCallbackImpl();



            EdmFileInfo[] addedFiles = null;
            List<EdmSelItem> selItems = new List<EdmSelItem>();
            foreach (EdmTaskFileInfo file in files)
            {
                try
                {
                    int OutputFileID = 0, OutputFolderID = 0;
                    if (!file.success) {
                        continue;
                    }
                    Addfile(instance, batchAdd, callback, selItems, file.OutputFilename, file.OutputFilePath, file.TempOutputFilePath, ref OutputFileID, ref OutputFolderID);
                    file.OutputFileID = OutputFileID;
                    file.OutputFolderID = OutputFolderID;
                    if (!string.IsNullOrEmpty(file.SecOutputFilePath))
                    {
                        OutputFileID = 0; OutputFolderID = 0;
                        // The secondary output uses a Contains test on the root path, not
                        // IsFolderInVault. A path without the root text is copied directly, and no
                        // vault IDs are recorded.
                        if (!file.SecOutputFilePath.Contains(vault_.RootFolderPath))
                        {
                            if (!Directory.Exists(Path.GetDirectoryName(file.SecOutputFilePath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(file.SecOutputFilePath));
                            }
                            File.Copy(file.TempSecOutputFilePath, file.SecOutputFilePath, true);
                            continue;
                        }
                        Addfile(instance, batchAdd, callback, selItems, file.SecOutputFilename, file.SecOutputFilePath, file.TempSecOutputFilePath, ref OutputFileID, ref OutputFolderID);
                        file.SecOutputFileID = OutputFileID;
                        file.SecOutputFolderID = OutputFolderID;
                    }
                }
                catch (Exception)
                {
                    file.success = false;
                    Logger.LogMsg("Invalid output path or file name.", Logger.LogLevel.Error);
                }
            }
            addedFiles = null;
            // A single commit adds everything queued by Addfile. addedFiles then holds the files that
            // were added.
            batchAdd.CommitAdd(0, ref addedFiles, 0, callback);
            Logger.LogMsg("File add complete!", Logger.LogLevel.Info);
            // Stays null when the commit added nothing, for example when every output was outside
            // the vault or replaced in place.
            if (addedFiles != null) // if files are added to vault
            {
                foreach (var fi in addedFiles)
                {
                    EdmSelItem item = new EdmSelItem();
                    // Paths are normalised and compared case-insensitively. Only OutputFilePath is
                    // matched, so an added secondary output gets no IDs on its entry, though it is
                    // still selected for unlock.
                    var taskSaveDetails = files.Find(f => string.Compare(Path.GetFullPath(f.OutputFilePath), Path.GetFullPath(fi.mbsPath), true) == 0);
                    if (taskSaveDetails != null)
                    {
                        taskSaveDetails.OutputFileID = fi.mlFileID;
                        taskSaveDetails.OutputFolderID = fi.mlFolderID;
                    }
                    item.mlDocID = fi.mlFileID;
                    item.mlProjID = fi.mlFolderID;
                    selItems.Add(item);

                }
            }

            // Runs before the unlock and whether or not addRef is set.
            SetFileAttributes(files);

            if (addRef)
                return;

            // The selection covers both files added by the commit and files checked out for
            // overwrite in Addfile.
            EdmSelItem[] selArray = selItems.ToArray();
            unlocker.AddSelection(vault_ as EdmVault5, ref selArray);

            // The tree must be created before UnlockFiles. Check-in uses an empty comment.
            unlocker.CreateTree(0, 1, unlockCallback);
            unlocker.Comment = "";
            unlocker.UnlockFiles(0, unlockCallback);


        }

        /// <summary>
        /// Deletes the generated files from the temp folder
        /// </summary>
        /// <param name="files"></param>
        private void DeleteTempPDFs(List<EdmTaskFileInfo> files)
        {
            Logger.LogMsg("Deleting temp PDFs", Logger.LogLevel.Info);
            foreach (EdmTaskFileInfo file in files)
            {
                string tempPath = file.TempOutputFilePath;
                if (File.Exists(tempPath))
                {
                    File.SetAttributes(tempPath, FileAttributes.Normal);
                    try
                    {
                        File.Delete(tempPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMsg(ex.ToString(), Logger.LogLevel.Error);
                    }
                }
            }
        }

        /// <summary>
        /// A plain, case-sensitive prefix test. With root "C:\Vault", "C:\Vault\PDF\A.pdf" gives
        /// true, but "c:\vault\PDF\A.pdf" gives false.
        /// </summary>
        private bool IsFolderInVault(string path)
        {
            if (path.StartsWith(vault_.RootFolderPath))
                return true;
            return false;
        }
    }
}
