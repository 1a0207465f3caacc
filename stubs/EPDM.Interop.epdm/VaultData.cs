// Stand-in for the vault client API: the data store of the plain vault over a local folder.
//
// Internal API for the other files of this stand-in:
//   VaultData.Open(root)        the store of the vault folder `root` (one instance per folder in a process;
//                               reloaded when the data file changed on disk). Its data file is
//                               <root>/.vault-data.xml (DataFileName) and is no vault file.
//   Save()                      writes the data file; call it after every change.
//   Root, Language, NextId()    the vault folder, its language, a new object id.
//   FolderId(fullPath)          the id of a vault folder (registered on first sight), FolderPath(id) back.
//   File(fullPath) / FileById(id)   the FileRecord (Id, FolderId, RelPath, Version, LocalVersion, Locked)
//                               of a vault file, registered on first sight at version 1.
//   RelPath(fullPath) / FullPath(relPath)   paths inside the vault ("" is the root, '/' separates).
//   Variables, Serials          the names of the card variables and serial-number generators.
//   Map(name, create)           a named string map kept in the data file: "dict:<name>" holds a vault
//                               dictionary; other prefixes (task properties, task instances, card values)
//                               are free for the other files of this stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EPDM.Interop.epdm
{
    internal sealed partial class FileRecord
    {
        public int Id;
        public int FolderId;
        public string RelPath;
        public int Version = 1;
        public int LocalVersion = 1;
        public bool Locked;
    }

    internal sealed partial class VaultData
    {
        public const string DataFileName = ".vault-data.xml";
        private static readonly Dictionary<string, VaultData> open = new Dictionary<string, VaultData>(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<string, int> folders = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, FileRecord> files = new Dictionary<string, FileRecord>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Dictionary<string, string>> maps = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private DateTime stamp;
        private int nextId = 1;

        public string Root { get; private set; }
        public EdmLanguage Language = EdmLanguage.EdmLang_English;
        public List<string> Variables = new List<string>();
        public List<string> Serials = new List<string>();

        private string DataPath => Path.Combine(Root, DataFileName);

        public static VaultData Open(string root)
        {
            root = Path.GetFullPath(Normalize(root)).TrimEnd(Path.DirectorySeparatorChar);
            lock (open)
            {
                VaultData data;
                if (!open.TryGetValue(root, out data) || data.stamp != System.IO.File.GetLastWriteTimeUtc(data.DataPath))
                {
                    data = new VaultData { Root = root };
                    data.Load();
                    open[root] = data;
                }
                return data;
            }
        }

        public static string Normalize(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        public int NextId()
        {
            return nextId++;
        }

        /// <summary>The path inside the vault, or null when the path is outside it or is the data file.</summary>
        public string RelPath(string fullPath)
        {
            string path = Path.GetFullPath(Normalize(fullPath)).TrimEnd(Path.DirectorySeparatorChar);
            if (path.Equals(Root, StringComparison.OrdinalIgnoreCase))
                return "";
            if (!path.StartsWith(Root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                return null;
            string rel = path.Substring(Root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
            return rel.Equals(DataFileName, StringComparison.OrdinalIgnoreCase) ? null : rel;
        }

        public string FullPath(string relPath)
        {
            return relPath.Length == 0 ? Root : Path.Combine(Root, relPath.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>The id of an existing vault folder, 0 when there is none.</summary>
        public int FolderId(string fullPath)
        {
            string rel = RelPath(fullPath);
            if (rel == null || !Directory.Exists(FullPath(rel)))
                return 0;
            int id;
            if (!folders.TryGetValue(rel, out id))
            {
                folders[rel] = id = NextId();
                Save();
            }
            return id;
        }

        /// <summary>The full path of the folder with this id, null when it is gone.</summary>
        public string FolderPath(int id)
        {
            foreach (KeyValuePair<string, int> folder in folders)
                if (folder.Value == id)
                    return Directory.Exists(FullPath(folder.Key)) ? FullPath(folder.Key) : null;
            return null;
        }

        /// <summary>The record of an existing vault file, null when there is none.</summary>
        public FileRecord File(string fullPath)
        {
            string rel = RelPath(fullPath);
            if (string.IsNullOrEmpty(rel) || !System.IO.File.Exists(FullPath(rel)))
                return null;
            FileRecord file;
            if (!files.TryGetValue(rel, out file))
            {
                int folderId = FolderId(Path.GetDirectoryName(FullPath(rel)));
                files[rel] = file = new FileRecord { Id = NextId(), FolderId = folderId, RelPath = rel };
                Save();
            }
            return file;
        }

        public FileRecord FileById(int id)
        {
            FileRecord file = files.Values.FirstOrDefault(f => f.Id == id);
            return file != null && System.IO.File.Exists(FullPath(file.RelPath)) ? file : null;
        }

        public Dictionary<string, string> Map(string name, bool create)
        {
            Dictionary<string, string> map;
            if (!maps.TryGetValue(name, out map) && create)
            {
                maps[name] = map = new Dictionary<string, string>();
                Save();
            }
            return map;
        }

        private void Load()
        {
            if (!System.IO.File.Exists(DataPath))
            {
                folders[""] = NextId();
                stamp = System.IO.File.GetLastWriteTimeUtc(DataPath);
                return;
            }
            XElement vault = XDocument.Load(DataPath).Root;
            nextId = (int?)vault.Attribute("nextId") ?? 1;
            EdmLanguage language;
            if (Enum.TryParse("EdmLang_" + (string)vault.Attribute("language"), out language))
                Language = language;
            foreach (XElement e in vault.Elements("folder"))
                folders[(string)e.Attribute("path")] = (int)e.Attribute("id");
            foreach (XElement e in vault.Elements("file"))
                files[(string)e.Attribute("path")] = new FileRecord
                {
                    Id = (int)e.Attribute("id"), FolderId = (int)e.Attribute("folder"), RelPath = (string)e.Attribute("path"),
                    Version = (int)e.Attribute("version"), LocalVersion = (int)e.Attribute("localVersion"), Locked = (bool)e.Attribute("locked")
                };
            Variables = vault.Elements("variable").Select(e => (string)e.Attribute("name")).ToList();
            Serials = vault.Elements("serial").Select(e => (string)e.Attribute("name")).ToList();
            foreach (XElement e in vault.Elements("map"))
                maps[(string)e.Attribute("name")] = e.Elements("entry").ToDictionary(x => (string)x.Attribute("key"), x => (string)x.Attribute("value"));
            if (!folders.ContainsKey(""))
                folders[""] = NextId();
            stamp = System.IO.File.GetLastWriteTimeUtc(DataPath);
        }

        public void Save()
        {
            XElement vault = new XElement("vault",
                new XAttribute("language", Language.ToString().Substring("EdmLang_".Length)),
                new XAttribute("nextId", nextId),
                folders.Select(f => new XElement("folder", new XAttribute("id", f.Value), new XAttribute("path", f.Key))),
                files.Values.Select(f => new XElement("file", new XAttribute("id", f.Id), new XAttribute("folder", f.FolderId),
                    new XAttribute("path", f.RelPath), new XAttribute("version", f.Version),
                    new XAttribute("localVersion", f.LocalVersion), new XAttribute("locked", f.Locked))),
                Variables.Select(v => new XElement("variable", new XAttribute("name", v))),
                Serials.Select(s => new XElement("serial", new XAttribute("name", s))),
                maps.Select(m => new XElement("map", new XAttribute("name", m.Key),
                    m.Value.Select(x => new XElement("entry", new XAttribute("key", x.Key), new XAttribute("value", x.Value ?? ""))))));
            new XDocument(vault).Save(DataPath);
            stamp = System.IO.File.GetLastWriteTimeUtc(DataPath);
        }
    }
}
