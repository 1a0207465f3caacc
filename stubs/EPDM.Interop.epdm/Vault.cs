// Stand-in for the vault client API: the vault, its objects, dictionaries, language and command manager.
// A plain vault over the local folder named by the environment variable EPDM_VAULT_ROOT: the vault's name is
// the folder's name, its files and subfolders are the vault's, and its other data is kept by VaultData
// (see VaultData.cs) in one data file in that folder. Every type is partial, so that other files of this
// stand-in add their members beside these.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace EPDM.Interop.epdm
{
    public enum EdmLanguage
    {
        EdmLang_English,
        EdmLang_Chinese,
        EdmLang_Czech,
        EdmLang_French,
        EdmLang_Italian,
        EdmLang_Japanese,
        EdmLang_Polish,
        EdmLang_Korean,
        EdmLang_Russian,
        EdmLang_Spanish,
        EdmLang_Portuguese,
        EdmLang_Turkish
    }

    public partial interface IEdmObject5
    {
        int ID { get; }
        string Name { get; }
    }

    public partial interface IEdmDictionary5 : IEdmObject5
    {
        /// <summary>False, and a null value, when the key is not in the dictionary.</summary>
        bool StringGetAt(string bsKey, out string pbsRetValue);
        void StringSetAt(string bsKey, string bsValue);
    }

    public partial interface IEdmVault5
    {
        bool IsLoggedIn { get; }
        string RootFolderPath { get; }
        EdmLanguage Language { get; }
        /// <summary>Logs in to the vault of that name; throws a COMException when there is no such vault.</summary>
        void LoginAuto(string bsVaultName, int lParentWnd);
        /// <summary>The names of the vaults on this machine (all of them, or those logged in to).</summary>
        string[] GetVaultNames(bool bLoggedInOnly);
        IEdmObject5 GetObject(EdmObjectType eType, int lObjectID);
        IEdmFolder5 GetFolderFromPath(string bsFolderPath);
        IEdmFile5 GetFileFromPath(string bsFilePath, out IEdmFolder5 ppoRetParentFolder);
        string[] GetVariableNames();
        string[] GetSerialNumberGeneratorNames();
        /// <summary>The named dictionary; null when it does not exist and bCreate is false.</summary>
        IEdmDictionary5 GetDictionary(string bsName, bool bCreate);
    }

    public partial interface IEdmVault11 : IEdmVault5
    {
    }

    /// <summary>The vault a caller creates, then logs in to.</summary>
    public partial class EdmVault5 : IEdmVault11
    {
        public const string RootVariable = "EPDM_VAULT_ROOT";
        private string root;

        internal VaultData Data
        {
            get
            {
                if (root == null)
                    throw new COMException("Not logged in to a vault");
                return VaultData.Open(root);
            }
        }

        private static string ConfiguredRoot
        {
            get
            {
                string root = Environment.GetEnvironmentVariable(RootVariable);
                return string.IsNullOrWhiteSpace(root) || !Directory.Exists(root) ? null : Path.GetFullPath(VaultData.Normalize(root)).TrimEnd(Path.DirectorySeparatorChar);
            }
        }

        public bool IsLoggedIn => root != null;
        public string RootFolderPath => Data.Root;
        public EdmLanguage Language => Data.Language;

        public void LoginAuto(string bsVaultName, int lParentWnd)
        {
            string root = ConfiguredRoot;
            if (root == null || !string.Equals(Path.GetFileName(root), bsVaultName, StringComparison.OrdinalIgnoreCase))
                throw new COMException("No vault named " + bsVaultName);
            this.root = VaultData.Open(root).Root;
        }

        public string[] GetVaultNames(bool bLoggedInOnly)
        {
            string root = ConfiguredRoot;
            if (root == null || (bLoggedInOnly && this.root == null))
                return new string[0];
            return new[] { Path.GetFileName(root) };
        }

        public IEdmObject5 GetObject(EdmObjectType eType, int lObjectID)
        {
            switch (eType)
            {
                case EdmObjectType.EdmObject_File:
                    FileRecord file = Data.FileById(lObjectID);
                    return file == null ? null : new EdmFile(this, file);
                case EdmObjectType.EdmObject_Folder:
                    string path = Data.FolderPath(lObjectID);
                    return path == null ? null : new EdmFolder(this, lObjectID, path);
                default:
                    return null;
            }
        }

        public IEdmFolder5 GetFolderFromPath(string bsFolderPath)
        {
            int id = Data.FolderId(bsFolderPath);
            return id == 0 ? null : new EdmFolder(this, id, Data.FullPath(Data.RelPath(bsFolderPath)));
        }

        public IEdmFile5 GetFileFromPath(string bsFilePath, out IEdmFolder5 ppoRetParentFolder)
        {
            FileRecord file = Data.File(bsFilePath);
            ppoRetParentFolder = file == null ? null : GetObject(EdmObjectType.EdmObject_Folder, file.FolderId) as IEdmFolder5;
            return file == null ? null : new EdmFile(this, file);
        }

        public string[] GetVariableNames() => Data.Variables.ToArray();

        public string[] GetSerialNumberGeneratorNames() => Data.Serials.ToArray();

        public IEdmDictionary5 GetDictionary(string bsName, bool bCreate)
        {
            return Data.Map("dict:" + bsName, bCreate) == null ? null : new EdmDictionary(this, bsName);
        }
    }

    // Public, so that a caller binding late (dynamic) sees its members.
    public sealed partial class EdmDictionary : IEdmDictionary5
    {
        private readonly EdmVault5 vault;

        internal EdmDictionary(EdmVault5 vault, string name)
        {
            this.vault = vault;
            Name = name;
        }

        public int ID => 0;
        public string Name { get; }

        public bool StringGetAt(string bsKey, out string pbsRetValue)
        {
            return vault.Data.Map("dict:" + Name, true).TryGetValue(bsKey, out pbsRetValue);
        }

        public void StringSetAt(string bsKey, string bsValue)
        {
            vault.Data.Map("dict:" + Name, true)[bsKey] = bsValue;
            vault.Data.Save();
        }
    }

    /// <summary>Takes the hooks an add-in asks for; the task host reads them back.</summary>
    public partial interface IEdmCmdMgr5
    {
        void AddHook(EdmCmdType eCmdType, object poUserData = null);
    }

    public partial class EdmCmdMgr : IEdmCmdMgr5
    {
        public System.Collections.Generic.List<EdmCmdType> Hooks { get; } = new System.Collections.Generic.List<EdmCmdType>();

        public void AddHook(EdmCmdType eCmdType, object poUserData = null)
        {
            if (!Hooks.Contains(eCmdType))
                Hooks.Add(eCmdType);
        }
    }
}
