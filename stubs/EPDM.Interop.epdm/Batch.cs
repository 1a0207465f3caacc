// Stand-in for the vault client API: the batch utilities of the plain vault (see Vault.cs) and the
// callbacks they ask and tell: batch get (brings local copies up to the current version), batch add
// (creates folders, copies files into vault folders as new, checked-out files) and batch unlock
// (checks files in). The plain vault has no file references: a tree is the selection itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace EPDM.Interop.epdm
{
    /// <summary>Asked by a batch add about each file it cannot add; told of its progress.</summary>
    public partial interface IEdmCallback6
    {
        EdmMBoxResult MsgBox(int lParentWnd, int lMsgID, string bsMsg, EdmMBoxType eType);
        /// <summary>False cancels the rest of the operation.</summary>
        bool SetProgress(EdmProgressType eType, int lPos, int lMax, string bsText);
    }

    /// <summary>Asked by a batch get before it replaces a checked-out local copy; told of errors and progress.</summary>
    public partial interface IEdmGetOpCallback
    {
        /// <summary>Yes replaces the local copy.</summary>
        EdmMBoxResult ConfirmGet(EdmGetConfirmReason eReason, int lFileID, string bsPath);
        void MsgBox(EdmGetOpMsg eMsg, int lFileID, string bsMsg);
        bool Progress(int lPos, int lMax, string bsPath);
    }

    /// <summary>Asked by a batch unlock about each file it cannot check in; told of its progress.</summary>
    public partial interface IEdmUnlockOpCallback
    {
        EdmUnlockOpReply MsgBox(EdmUnlockOpMsg eMsg, ref EdmUnlockErrInfo poErrInfo, string bsMsg);
        bool Progress(EdmUnlockEvent eEvent, int lPos, int lMax, string bsPath);
    }

    public partial interface IEdmBatchGet
    {
        void AddSelection(EdmVault5 poVault, ref EdmSelItem[] ppoSelection);
        /// <summary>Collects the selected files whose local copy is not the current version.</summary>
        bool CreateTree(int lParentWnd, int lEdmGetCmdFlags);
        int FileCount { get; }
        void GetFiles(int lParentWnd, IEdmGetOpCallback poCallback);
    }

    public partial interface IEdmBatchAdd
    {
        int AddFileFromPath(string bsLocalPath, int lDestFolderID, int lEdmAddFlags = 0, string bsNewName = "");
        void AddFolderPath(string bsFolderPath, int lParentFolderID = 0, int lEdmAddFlags = 0, object poReserved = null, int lParentWnd = 0);
        /// <summary>Adds what was queued: the folders, then the files; ppoAddedFiles lists the added files.</summary>
        int CommitAdd(int lParentWnd, ref EdmFileInfo[] ppoAddedFiles, int lEdmAddFlags = 0, IEdmCallback6 poCallback = null);
    }

    public partial interface IEdmBatchUnlock
    {
        void AddSelection(EdmVault5 poVault, ref EdmSelItem[] ppoSelection);
        /// <summary>Collects the selected files that are checked out.</summary>
        bool CreateTree(int lParentWnd, int lEdmUnlockBuildTreeFlags, IEdmUnlockOpCallback poCallback = null);
        string Comment { get; set; }
        void UnlockFiles(int lParentWnd, IEdmUnlockOpCallback poCallback = null);
    }

    public partial interface IEdmVault11
    {
        /// <summary>A new batch get, add or unlock.</summary>
        object CreateUtility(EdmUtility eType);
    }

    public partial class EdmVault5
    {
        public object CreateUtility(EdmUtility eType)
        {
            // Only batch get, add and unlock exist in this stub; any other EdmUtility value throws
            // a COMException, whereas the real vault also creates its other utilities.
            switch (eType)
            {
                case EdmUtility.EdmUtil_BatchGet: return new EdmBatchGet(this);
                case EdmUtility.EdmUtil_BatchAdd: return new EdmBatchAdd(this);
                case EdmUtility.EdmUtil_BatchUnlock: return new EdmBatchUnlock(this);
                default: throw new COMException("The vault stand-in has no " + eType);
            }
        }
    }

    internal sealed class EdmBatchGet : IEdmBatchGet
    {
        private readonly EdmVault5 vault;
        private readonly List<int> selection = new List<int>();
        private List<FileRecord> tree = new List<FileRecord>();

        public EdmBatchGet(EdmVault5 vault)
        {
            this.vault = vault;
        }

        public int FileCount => tree.Count;

        public void AddSelection(EdmVault5 poVault, ref EdmSelItem[] ppoSelection)
        {
            selection.AddRange(ppoSelection.Select(s => s.mlDocID));
        }

        /// <summary>
        /// This stub ignores lEdmGetCmdFlags, whereas the real batch get honours its command flags,
        /// such as one that also checks the files out.
        /// </summary>
        public bool CreateTree(int lParentWnd, int lEdmGetCmdFlags)
        {
            tree = selection.Distinct().Select(vault.Data.FileById).Where(f => f != null && f.LocalVersion != f.Version).ToList();
            return tree.Count > 0;
        }

        /// <summary>
        /// Unlike the real batch get, no file content is copied here: a file counts as fetched only
        /// by raising its recorded local version to the current one.
        /// </summary>
        public void GetFiles(int lParentWnd, IEdmGetOpCallback poCallback)
        {
            for (int i = 0; i < tree.Count; i++)
            {
                FileRecord file = tree[i];
                string path = vault.Data.FullPath(file.RelPath);
                if (poCallback != null && !poCallback.Progress(i, tree.Count, path))
                    break;
                if (file.Locked && (poCallback == null || poCallback.ConfirmGet(EdmGetConfirmReason.Egcr_Locked, file.Id, path) != EdmMBoxResult.EdmMbr_Yes))
                    continue;
                file.LocalVersion = file.Version;
            }
            vault.Data.Save();
        }
    }

    internal sealed class EdmBatchAdd : IEdmBatchAdd
    {
        private readonly EdmVault5 vault;
        private readonly List<string> folders = new List<string>();
        private readonly List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();

        public EdmBatchAdd(EdmVault5 vault)
        {
            this.vault = vault;
        }

        public int AddFileFromPath(string bsLocalPath, int lDestFolderID, int lEdmAddFlags = 0, string bsNewName = "")
        {
            string folder = vault.Data.FolderPath(lDestFolderID);
            string name = string.IsNullOrEmpty(bsNewName) ? Path.GetFileName(VaultData.Normalize(bsLocalPath)) : bsNewName;
            files.Add(new KeyValuePair<string, string>(VaultData.Normalize(bsLocalPath), folder == null ? null : Path.Combine(folder, name)));
            return files.Count;
        }

        public void AddFolderPath(string bsFolderPath, int lParentFolderID = 0, int lEdmAddFlags = 0, object poReserved = null, int lParentWnd = 0)
        {
            folders.Add(bsFolderPath);
        }

        public int CommitAdd(int lParentWnd, ref EdmFileInfo[] ppoAddedFiles, int lEdmAddFlags = 0, IEdmCallback6 poCallback = null)
        {
            VaultData data = vault.Data;
            foreach (string folder in folders)
            {
                if (data.RelPath(folder) != null)
                    Directory.CreateDirectory(data.FullPath(data.RelPath(folder)));
                else
                    Report(poCallback, lParentWnd, "The folder is not in the vault: " + folder);
            }
            folders.Clear();

            List<EdmFileInfo> added = new List<EdmFileInfo>();
            for (int i = 0; i < files.Count; i++)
            {
                string source = files[i].Key, target = files[i].Value;
                if (poCallback != null && !poCallback.SetProgress(EdmProgressType.Ept_Operation, i, files.Count, source))
                    break;
                if (target == null || !File.Exists(source) || File.Exists(target))
                {
                    Report(poCallback, lParentWnd, target == null ? "No such vault folder for " + source
                        : File.Exists(target) ? "The vault has a file at " + target : "No such file: " + source);
                    continue;
                }
                File.Copy(source, target);
                FileRecord file = data.File(target);
                file.Locked = true;
                file.Version = file.LocalVersion = 0;
                added.Add(new EdmFileInfo { mlFileID = file.Id, mlFolderID = file.FolderId, mbsPath = target, mpoObject = new EdmFile(vault, file) });
            }
            files.Clear();
            data.Save();
            ppoAddedFiles = added.ToArray();
            return added.Count;
        }

        private static void Report(IEdmCallback6 callback, int parentWnd, string message)
        {
            if (callback != null)
                callback.MsgBox(parentWnd, 0, message, EdmMBoxType.EdmMbt_OKOnly);
        }
    }

    internal sealed class EdmBatchUnlock : IEdmBatchUnlock
    {
        private readonly EdmVault5 vault;
        private readonly List<EdmSelItem> selection = new List<EdmSelItem>();
        private List<EdmSelItem> tree = new List<EdmSelItem>();

        public EdmBatchUnlock(EdmVault5 vault)
        {
            this.vault = vault;
        }

        public string Comment { get; set; } = "";

        public void AddSelection(EdmVault5 poVault, ref EdmSelItem[] ppoSelection)
        {
            selection.AddRange(ppoSelection);
        }

        public bool CreateTree(int lParentWnd, int lEdmUnlockBuildTreeFlags, IEdmUnlockOpCallback poCallback = null)
        {
            tree = selection.GroupBy(s => s.mlDocID).Select(g => g.First()).Where(s =>
            {
                FileRecord file = vault.Data.FileById(s.mlDocID);
                return file == null || file.Locked;
            }).ToList();
            if (poCallback != null)
                poCallback.Progress(EdmUnlockEvent.Euev_ReadingFileRefs, tree.Count, tree.Count, "");
            return tree.Count > 0;
        }

        public void UnlockFiles(int lParentWnd, IEdmUnlockOpCallback poCallback = null)
        {
            for (int i = 0; i < tree.Count; i++)
            {
                if (poCallback != null && !poCallback.Progress(EdmUnlockEvent.Euev_UnlockFile, i, tree.Count, ""))
                    return;
                FileRecord file;
                EdmUnlockOpReply reply = EdmUnlockOpReply.Euor_SkipFile;
                while ((file = vault.Data.FileById(tree[i].mlDocID)) == null)
                {
                    EdmUnlockErrInfo info = new EdmUnlockErrInfo { mlDocID = tree[i].mlDocID };
                    reply = poCallback == null ? EdmUnlockOpReply.Euor_SkipFile
                        : poCallback.MsgBox(EdmUnlockOpMsg.Euom_LocalFileNotFound, ref info, "The local file of " + tree[i].mlDocID + " is missing");
                    if (reply != EdmUnlockOpReply.Euor_Retry)
                        break;
                }
                if (file != null)
                    new EdmFile(vault, file).UnlockFile(lParentWnd, Comment);
                else if (reply == EdmUnlockOpReply.Euor_Cancel || reply == EdmUnlockOpReply.Euor_Error)
                    return;
            }
        }
    }
}
