// Stand-in for the vault client API: the folders and files of the plain vault over a local folder
// (see Vault.cs). A file's local copy is the file in the vault folder; its versions are counted in VaultData.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace EPDM.Interop.epdm
{
    public partial interface IEdmFolder5 : IEdmObject5
    {
        string LocalPath { get; }
        IEdmFolder5[] GetSubFolders();
    }

    public partial interface IEdmFolder6 : IEdmFolder5
    {
    }

    public partial interface IEdmFile5 : IEdmObject5
    {
        int CurrentVersion { get; }
        /// <summary>The version of the local copy.</summary>
        int GetLocalVersionNo(ref object poFolderIDorPath);
        string GetLocalPath(int lFolderID);
        bool IsLocked { get; }
        /// <summary>Checks the file out; throws when it is checked out already.</summary>
        void LockFile(int lFolderID, int lParentWnd, int lEdmLockFlags = 0);
        /// <summary>Checks the file in: its local copy becomes the next version.</summary>
        void UnlockFile(int lParentWnd, string bsComment, int lEdmUnlockFlags = 0);
        /// <summary>
        /// Brings the local copy up to the current version; when poPathOrFolderID names another
        /// folder, copies the file there (under bsNewName when given).
        /// </summary>
        void GetFileCopy(int lParentWnd, ref object poVersionNoOrRevisionName, ref object poPathOrFolderID, int lEdmGetFlags = 0, string bsNewName = "");
    }

    internal sealed partial class EdmFolder : IEdmFolder6
    {
        private readonly EdmVault5 vault;

        public EdmFolder(EdmVault5 vault, int id, string path)
        {
            this.vault = vault;
            ID = id;
            LocalPath = path;
        }

        public int ID { get; }
        public string LocalPath { get; }
        public string Name => Path.GetFileName(LocalPath);

        public IEdmFolder5[] GetSubFolders()
        {
            return Directory.GetDirectories(LocalPath).OrderBy(p => p).Select(vault.GetFolderFromPath).ToArray();
        }
    }

    internal sealed partial class EdmFile : IEdmFile5
    {
        private readonly EdmVault5 vault;
        internal readonly FileRecord Record;

        public EdmFile(EdmVault5 vault, FileRecord record)
        {
            this.vault = vault;
            Record = record;
        }

        public int ID => Record.Id;
        public string Name => Path.GetFileName(Record.RelPath);
        public int CurrentVersion => Record.Version;
        public bool IsLocked => Record.Locked;

        public int GetLocalVersionNo(ref object poFolderIDorPath) => Record.LocalVersion;

        public string GetLocalPath(int lFolderID) => vault.Data.FullPath(Record.RelPath);

        public void LockFile(int lFolderID, int lParentWnd, int lEdmLockFlags = 0)
        {
            if (Record.Locked)
                throw new COMException("The file is checked out: " + Name);
            Record.Locked = true;
            vault.Data.Save();
        }

        public void UnlockFile(int lParentWnd, string bsComment, int lEdmUnlockFlags = 0)
        {
            if (!Record.Locked)
                throw new COMException("The file is not checked out: " + Name);
            Record.Locked = false;
            Record.LocalVersion = ++Record.Version;
            vault.Data.Save();
        }

        public void GetFileCopy(int lParentWnd, ref object poVersionNoOrRevisionName, ref object poPathOrFolderID, int lEdmGetFlags = 0, string bsNewName = "")
        {
            string source = GetLocalPath(Record.FolderId);
            string target = poPathOrFolderID is int ? vault.Data.FolderPath((int)poPathOrFolderID) : poPathOrFolderID as string;
            target = target == null ? null : VaultData.Normalize(target);
            if (!string.IsNullOrEmpty(target) && !string.Equals(Path.GetFullPath(target), Path.GetDirectoryName(source), StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(source, Path.Combine(target, string.IsNullOrEmpty(bsNewName) ? Name : bsNewName), true);
                return;
            }
            Record.LocalVersion = Record.Version;
            vault.Data.Save();
        }
    }
}
