// Stand-in for the vault client API: what 001 asks of files, folders and the vault beyond the core
// (see Vault.cs, FolderFile.cs): a file's revision, workflow state and card variables, folder rights
// and deletes, message boxes. The plain vault has no revision scheme, workflow or users: a file's
// revision, state and card values are those kept in the data file's map "file:<file id>" (keys
// "revision", "state", "<configuration>|<variable>"), empty when none is kept; its one user has every right.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace EPDM.Interop.epdm
{
    public partial interface IEdmFile5
    {
        string CurrentRevision { get; }
        IEdmState5 CurrentState { get; }
        IEdmEnumeratorVariable5 GetEnumeratorVariable(string bsCompoundDocPath = "");
    }

    public partial interface IEdmFolder5
    {
        bool HasRightsEx(int lEdmRightFlags, int lUserID = 0);
        /// <summary>Deletes the file of that id from this folder and from the vault.</summary>
        void DeleteFile(int lParentWnd, int lFileID, bool bForce = false);
    }

    public partial interface IEdmState5 : IEdmObject5
    {
    }

    public partial interface IEdmEnumeratorVariable5
    {
        /// <summary>The card value of that variable in that configuration ("" for the file's own); false and null when it has none.</summary>
        bool GetVar(string bsVarName, string bsCfgName, out object poRetValue);
        void CloseFile(bool bFlush);
    }

    public partial interface IEdmEnumeratorVariable8 : IEdmEnumeratorVariable5
    {
    }

    public partial interface IEdmVault11
    {
        /// <summary>Tells the user; the stand-in has no window and writes the message to the error output.</summary>
        EdmMBoxResult MsgBox(int lParentWnd, string bsMsg, EdmMBoxType eType = EdmMBoxType.EdmMbt_OKOnly, string bsCaption = "");
    }

    public partial class EdmVault5
    {
        public EdmMBoxResult MsgBox(int lParentWnd, string bsMsg, EdmMBoxType eType = EdmMBoxType.EdmMbt_OKOnly, string bsCaption = "")
        {
            Console.Error.WriteLine("{0}: {1}", bsCaption, bsMsg);
            return EdmMBoxResult.EdmMbr_OK;
        }
    }

    internal sealed partial class VaultData
    {
        /// <summary>Drops a deleted file's record, so that a file added later at its path is a new one.</summary>
        internal void Forget(FileRecord file)
        {
            files.Remove(file.RelPath);
            maps.Remove("file:" + file.Id);
            Save();
        }
    }

    internal sealed partial class EdmFile : IEdmEnumeratorVariable8
    {
        private string Kept(string key)
        {
            string value;
            return vault.Data.Map("file:" + ID, true).TryGetValue(key, out value) ? value : null;
        }

        public string CurrentRevision => Kept("revision") ?? "";
        public IEdmState5 CurrentState => new EdmState(Kept("state") ?? "");

        public IEdmEnumeratorVariable5 GetEnumeratorVariable(string bsCompoundDocPath = "") => this;

        public bool GetVar(string bsVarName, string bsCfgName, out object poRetValue)
        {
            poRetValue = Kept((bsCfgName ?? "") + "|" + bsVarName);
            return poRetValue != null;
        }

        public void CloseFile(bool bFlush)
        {
        }
    }

    internal sealed partial class EdmFolder
    {
        public bool HasRightsEx(int lEdmRightFlags, int lUserID = 0) => true;

        public void DeleteFile(int lParentWnd, int lFileID, bool bForce = false)
        {
            FileRecord file = vault.Data.FileById(lFileID);
            if (file == null || file.FolderId != ID)
                throw new COMException("No file " + lFileID + " in " + LocalPath);
            if (file.Locked && !bForce)
                throw new COMException("The file is checked out");
            string path = vault.Data.FullPath(file.RelPath);
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
            vault.Data.Forget(file);
        }
    }

    internal sealed class EdmState : IEdmState5
    {
        public EdmState(string name)
        {
            Name = name;
        }

        public int ID => 0;
        public string Name { get; }
        public EdmObjectType ObjectType => EdmObjectType.EdmObject_State;
    }
}
