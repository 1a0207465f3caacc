// Stand-in for the CAD program's API (namespace SolidWorks.Interop.sldworks). It is no CAD system:
// SldWorksApp keeps the documents it opens or creates as plain text files (type, configurations,
// custom properties, summary fields, components) that it saves, so that 002's export runs on it.
// IModelDoc2, IDrawingDoc, ICustomPropertyManager and the destroy-notify delegate are 002's own
// declarations, compiled here as linked files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.sldworks
{
    public interface SldWorks
    {
        event DSldWorksEvents_DestroyNotifyEventHandler DestroyNotify;
        bool StartupProcessCompleted { get; }
        string RevisionNumber();
        bool SetUserPreferenceToggle(int UserPreferenceValue, bool OnFlag);
        string GetSearchFolders(int FolderType);
        bool SetSearchFolders(int FolderType, string Folders);
        ModelDoc2 GetOpenDocument(string DocName);
        ModelDoc2 OpenDoc6(string FileName, int Type, int Options, string Configuration, ref int Errors, ref int Warnings);
        ModelDoc2 INewDocument2(string TemplateName, int PaperSize, double Width, double Height);
        int ICopyDocument(string SourceDoc, string DestDoc, int Options, ref string Warnings, ref string Errors, int Flags);
        object ActivateDoc(string Name);
        void CloseDoc(string Name);
        void ExitApp();
    }

    public interface ModelDoc2 : IModelDoc2
    {
        /// <summary>The summary fields by id (the indexer of IModelDoc2 under its own name).</summary>
        SummaryFields SummaryInfo { get; }
    }

    public interface AssemblyDoc
    {
        Component2 AddComponent4(string CompName, string ConfigName, double X, double Y, double Z);
        bool ReplaceComponents(string FileName, string ConfigName, bool ReplaceAllInstance, bool ReAttach);
        bool ForceRebuild2(bool TopOnly);
        bool CompConfigProperties4(int Suppression, int Solving, bool Visibility, bool FeatureDetails, string ConfigurationName, bool ExcludeFromBOM);
        object GetComponents(bool ToplevelOnly);
    }

    public interface DrawingDoc : IDrawingDoc { }

    public interface Sheet
    {
        object GetViews();
    }

    public interface Component
    {
        string Name2 { get; }
    }

    public interface Component2 : Component
    {
        bool IsVirtual { get; }
        string GetPathName();
        int SetSuppression2(int State);
    }

    public interface Configuration
    {
        string Name { get; }
        CustomPropertyManager CustomPropertyManager { get; }
        object GetRootComponent();
        bool IsSpeedPak();
        Configuration GetParent();
    }

    public interface ConfigurationManager
    {
        Configuration ActiveConfiguration { get; }
        Configuration AddConfiguration(string Name, string Comment, string AlternateName, int Options, string ParentConfigName, string Description);
    }

    public interface ModelDocExtension
    {
        /// <summary>The custom property manager of a configuration, "" for the document's own.</summary>
        CustomPropertyManagers CustomPropertyManager { get; }
        bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings);
        bool SelectByID2(string Name, string Type, double X, double Y, double Z, bool Append, int Mark, object Callout, int SelectOption);
        bool DeleteSelection2(int Options);
    }

    public interface CustomPropertyManager : ICustomPropertyManager { }

    public sealed class SummaryFields
    {
        private readonly IModelDoc2 doc;
        internal SummaryFields(IModelDoc2 doc) { this.doc = doc; }
        public string this[int FieldId] { get { return doc[FieldId]; } set { doc[FieldId] = value; } }
    }

    public sealed class CustomPropertyManagers
    {
        private readonly StandInDocument doc;
        internal CustomPropertyManagers(StandInDocument doc) { this.doc = doc; }
        public CustomPropertyManager this[string ConfigName] { get { return new StandInPropertyManager(doc, ConfigName); } }
    }

    /// <summary>The plain application: documents by full path, kept in memory until closed. Where
    /// this assembly is registered for COM, it is created by the ProgId that 002 asks for.</summary>
    [ComVisible(true), Guid("A905C89C-0BE1-4845-B8B3-EAAA58C6C222"), ProgId("SldWorks.Application")]
    public class SldWorksApp : SldWorks
    {
        private readonly Dictionary<string, StandInDocument> open = new Dictionary<string, StandInDocument>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, string> searchFolders = new Dictionary<int, string>();
        private readonly Dictionary<int, bool> toggles = new Dictionary<int, bool>();

        public event DSldWorksEvents_DestroyNotifyEventHandler DestroyNotify;
        /// <summary>
        /// Always true here; in the CAD program it turns true only once start-up has finished.
        /// </summary>
        public bool StartupProcessCompleted { get { return true; } }
        /// <summary>
        /// A fixed revision string, unlike the CAD program, which reports its installed version.
        /// </summary>
        public string RevisionNumber() { return "27.0.0"; }
        /// <summary>
        /// The toggle is only recorded and changes no behaviour; every call returns true.
        /// </summary>
        public bool SetUserPreferenceToggle(int UserPreferenceValue, bool OnFlag) { toggles[UserPreferenceValue] = OnFlag; return true; }
        public string GetSearchFolders(int FolderType) { string f; return searchFolders.TryGetValue(FolderType, out f) ? f : ""; }
        public bool SetSearchFolders(int FolderType, string Folders) { searchFolders[FolderType] = Folders; return true; }

        public ModelDoc2 GetOpenDocument(string DocName)
        {
            StandInDocument d;
            return DocName != null && open.TryGetValue(DocName, out d) ? d : null;
        }

        /// <summary>
        /// Type, Options and Configuration are ignored and Warnings is never set, whereas the CAD
        /// program opens the requested configuration; only the 1 and 2 error bits are ever raised.
        /// </summary>
        public ModelDoc2 OpenDoc6(string FileName, int Type, int Options, string Configuration, ref int Errors, ref int Warnings)
        {
            var doc = GetOpenDocument(FileName);
            if (doc != null)
                return doc;
            if (!File.Exists(FileName))
            {
                Errors |= 2;
                return null;
            }
            try
            {
                var d = StandInDocument.Load(this, FileName);
                open[FileName] = d;
                return d;
            }
            catch (Exception)
            {
                Errors |= 1;
                return null;
            }
        }

        /// <summary>
        /// PaperSize, Width and Height are ignored, and the new document is not added to the open
        /// documents until SaveAs gives it a path.
        /// </summary>
        public ModelDoc2 INewDocument2(string TemplateName, int PaperSize, double Width, double Height)
        {
            StandInDocument d;
            try
            {
                d = StandInDocument.Load(this, TemplateName);
            }
            catch (Exception)
            {
                // A template that is missing or not of this stand-in's own format gives a blank document of its type.
                d = StandInDocument.Create(this, TypeFromExtension(TemplateName));
            }
            d.Path = "";
            return d;
        }

        /// <summary>
        /// A plain file copy that ignores Options and Flags; the CAD program's copy can also update
        /// references to the copied document, which this stub never does.
        /// </summary>
        public int ICopyDocument(string SourceDoc, string DestDoc, int Options, ref string Warnings, ref string Errors, int Flags)
        {
            try
            {
                File.Copy(SourceDoc, DestDoc, true);
                return 0;
            }
            catch (Exception e)
            {
                Errors = e.Message;
                return 2;
            }
        }

        public object ActivateDoc(string Name)
        {
            var d = GetOpenDocument(Name) as StandInDocument;
            if (d != null)
                d.Visible = true;
            return d;
        }

        public void CloseDoc(string Name)
        {
            if (Name != null)
                open.Remove(Name);
        }

        public void ExitApp()
        {
            open.Clear();
            DestroyNotify?.Invoke();
        }

        internal void Register(StandInDocument d)
        {
            open[d.Path] = d;
        }

        internal static int TypeFromExtension(string path)
        {
            switch ((System.IO.Path.GetExtension(path) ?? "").ToLowerInvariant())
            {
                case ".sldasm": case ".asmdot": return 2;
                case ".slddrw": case ".drwdot": return 3;
                default: return 1;
            }
        }
    }

    /// <summary>A configuration of a stand-in document, with its own custom properties.</summary>
    public class StandInConfiguration : Configuration
    {
        internal readonly StandInDocument Doc;
        internal string Parent = "";
        internal StandInConfiguration(StandInDocument doc, string name) { Doc = doc; Name = name; }
        public string Name { get; internal set; }
        public CustomPropertyManager CustomPropertyManager { get { return new StandInPropertyManager(Doc, Name); } }
        public object GetRootComponent() { return new StandInComponent(Doc, System.IO.Path.GetFileNameWithoutExtension(Doc.Path), Doc.Path); }
        /// <summary>
        /// Always false here, whereas the CAD program reports whether the configuration is a
        /// SpeedPak one.
        /// </summary>
        public bool IsSpeedPak() { return false; }
        public Configuration GetParent() { return Doc.Configurations.FirstOrDefault(c => c.Name == Parent); }
    }

    /// <summary>A component of a stand-in assembly: the file it shows and its suppression per configuration.</summary>
    public class StandInComponent : Component2
    {
        private readonly StandInDocument owner;
        internal readonly Dictionary<string, int> Suppression = new Dictionary<string, int>();
        internal string Path;
        internal string Configuration = "";
        internal StandInComponent(StandInDocument owner, string name, string path) { this.owner = owner; Name2 = name; Path = path; }
        public string Name2 { get; internal set; }
        public bool IsVirtual { get { return Name2.Contains("^"); } }
        public string GetPathName() { return Path; }
        public int SetSuppression2(int State) { Suppression[owner.ActiveConfigurationName] = State; return 1; }
    }

    internal class StandInPropertyManager : CustomPropertyManager
    {
        private readonly StandInDocument doc;
        private readonly string config;
        internal StandInPropertyManager(StandInDocument doc, string config) { this.doc = doc; this.config = config ?? ""; }
        private List<string[]> Rows { get { return doc.Properties.Where(p => p[0] == config).ToList(); } }
        public object GetNames() { var names = Rows.Select(p => p[1]).ToArray(); return names.Length == 0 ? null : names; }
        public int Delete(string FieldName) { return doc.Properties.RemoveAll(p => p[0] == config && p[1] == FieldName) > 0 ? 0 : 1; }
        public int Add2(string FieldName, int FieldType, string FieldValue)
        {
            if (Rows.Any(p => p[1] == FieldName))
                return 0;
            doc.Properties.Add(new[] { config, FieldName, FieldType.ToString(), FieldValue ?? "" });
            return 1;
        }
    }

    /// <summary>
    /// A document of the stand-in. Its file holds one record a line, fields split by tabs:
    /// type, active, config (name, parent), prop (config, name, type, value), summary (id, value),
    /// comp (name, path, configuration, then config=suppression pairs), sheet (name, views).
    /// </summary>
    public class StandInDocument : ModelDoc2, AssemblyDoc, ModelDocExtension, ConfigurationManager
    {
        private readonly SldWorksApp app;
        internal string Path = "";
        internal int Type;
        internal string ActiveConfigurationName = "Default";
        internal readonly List<StandInConfiguration> Configurations = new List<StandInConfiguration>();
        internal readonly List<string[]> Properties = new List<string[]>();
        internal readonly Dictionary<int, string> Summary = new Dictionary<int, string>();
        internal readonly List<StandInComponent> Components = new List<StandInComponent>();
        private readonly List<StandInComponent> selection = new List<StandInComponent>();

        protected StandInDocument(SldWorksApp app) { this.app = app; }

        internal static StandInDocument Create(SldWorksApp app, int type)
        {
            StandInDocument d = type == 3 ? new StandInDrawing(app) : new StandInDocument(app);
            d.Type = type;
            d.Configurations.Add(new StandInConfiguration(d, "Default"));
            return d;
        }

        internal static StandInDocument Load(SldWorksApp app, string path)
        {
            var lines = File.ReadAllLines(path).Select(l => l.Split('\t')).ToList();
            var typeLine = lines.FirstOrDefault(l => l[0] == "type");
            if (typeLine == null)
                throw new InvalidDataException(path);
            int type = int.Parse(typeLine[1]);
            StandInDocument d = type == 3 ? new StandInDrawing(app) : new StandInDocument(app);
            d.Type = type;
            d.Path = path;
            foreach (var l in lines)
            {
                switch (l[0])
                {
                    case "active": d.ActiveConfigurationName = l[1]; break;
                    case "config": d.Configurations.Add(new StandInConfiguration(d, l[1]) { Parent = l[2] }); break;
                    case "prop": d.Properties.Add(l.Skip(1).ToArray()); break;
                    case "summary": d.Summary[int.Parse(l[1])] = l[2]; break;
                    case "comp":
                        var c = new StandInComponent(d, l[1], l[2]) { Configuration = l[3] };
                        foreach (var pair in l.Skip(4).Select(p => p.Split('=')))
                            c.Suppression[pair[0]] = int.Parse(pair[1]);
                        d.Components.Add(c);
                        break;
                    case "sheet": (d as StandInDrawing)?.Sheets.Add(new StandInSheet(l[1]) { Views = l.Skip(2).ToList() }); break;
                }
            }
            if (d.Configurations.Count == 0)
                d.Configurations.Add(new StandInConfiguration(d, "Default"));
            return d;
        }

        protected virtual IEnumerable<string> Records()
        {
            yield return "type\t" + Type;
            yield return "active\t" + ActiveConfigurationName;
            foreach (var c in Configurations)
                yield return "config\t" + c.Name + "\t" + c.Parent;
            foreach (var p in Properties)
                yield return "prop\t" + string.Join("\t", p.Select(Clean));
            foreach (var s in Summary)
                yield return "summary\t" + s.Key + "\t" + Clean(s.Value);
            foreach (var c in Components)
                yield return "comp\t" + c.Name2 + "\t" + c.Path + "\t" + c.Configuration
                    + string.Concat(c.Suppression.Select(p => "\t" + p.Key + "=" + p.Value));
        }

        private static string Clean(string s) { return (s ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' '); }

        private bool Write(string path, ref int errors)
        {
            try
            {
                File.WriteAllLines(path, Records());
                return true;
            }
            catch (Exception)
            {
                errors |= 1;
                return false;
            }
        }

        private StandInConfiguration Find(string name) { return Configurations.FirstOrDefault(c => c.Name == name); }

        // IModelDoc2
        public string GetPathName() { return Path; }
        public new int GetType() { return Type; }
        public bool Visible { get; set; }
        public Configuration IGetActiveConfiguration() { return Find(ActiveConfigurationName); }
        public string this[int FieldId]
        {
            get { string v; return Summary.TryGetValue(FieldId, out v) ? v : ""; }
            set { Summary[FieldId] = value; }
        }
        public SummaryFields SummaryInfo { get { return new SummaryFields(this); } }
        public int GetCustomInfoCount() { return Properties.Count(p => p[0] == ""); }
        public object GetCustomInfoNames() { return Properties.Where(p => p[0] == "").Select(p => p[1]).ToArray(); }
        public object GetConfigurationNames() { return Configurations.Select(c => c.Name).ToArray(); }
        public int GetCustomInfoType3(string Configuration, string FieldName)
        {
            var p = Properties.FirstOrDefault(r => r[0] == (Configuration ?? "") && r[1] == FieldName);
            return p == null ? 0 : int.Parse(p[2]);
        }
        public Configuration IGetConfigurationByName(string Name) { return Find(Name); }
        public bool ShowConfiguration2(string ConfigurationName)
        {
            if (Find(ConfigurationName) == null)
                return false;
            ActiveConfigurationName = ConfigurationName;
            return true;
        }
        public bool DeleteConfiguration2(string ConfigurationName)
        {
            if (ConfigurationName == ActiveConfigurationName || Find(ConfigurationName) == null)
                return false;
            Configurations.Remove(Find(ConfigurationName));
            Properties.RemoveAll(p => p[0] == ConfigurationName);
            return true;
        }
        public string GetCustomInfoValue(string Configuration, string FieldName)
        {
            var p = Properties.FirstOrDefault(r => r[0] == (Configuration ?? "") && r[1] == FieldName);
            return p == null ? "" : p[3];
        }
        public bool Save3(int Options, ref int Errors, ref int Warnings)
        {
            if (string.IsNullOrEmpty(Path))
            {
                Errors |= 1;
                return false;
            }
            return Write(Path, ref Errors);
        }
        public ModelDocExtension Extension { get { return this; } }
        public ConfigurationManager ConfigurationManager { get { return this; } }

        // ModelDocExtension
        public CustomPropertyManagers CustomPropertyManager { get { return new CustomPropertyManagers(this); } }
        public bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings)
        {
            if (!Write(Name, ref Errors))
                return false;
            Path = Name;
            app.Register(this);
            return true;
        }
        /// <summary>
        /// Only components named as component@assembly can be selected, and Type, the coordinates,
        /// Mark and SelectOption are ignored; the CAD program selects many kinds of entity.
        /// </summary>
        public bool SelectByID2(string Name, string Type, double X, double Y, double Z, bool Append, int Mark, object Callout, int SelectOption)
        {
            if (!Append)
                selection.Clear();
            var c = Components.FirstOrDefault(k => k.Name2 + "@" + System.IO.Path.GetFileNameWithoutExtension(Path) == Name);
            if (c != null)
                selection.Add(c);
            return c != null;
        }
        public bool DeleteSelection2(int Options)
        {
            foreach (var c in selection)
                Components.Remove(c);
            bool any = selection.Count > 0;
            selection.Clear();
            return any;
        }

        // ConfigurationManager
        public Configuration ActiveConfiguration { get { return IGetActiveConfiguration(); } }
        public Configuration AddConfiguration(string Name, string Comment, string AlternateName, int Options, string ParentConfigName, string Description)
        {
            var c = Find(Name);
            if (c == null)
                Configurations.Add(c = new StandInConfiguration(this, Name));
            c.Parent = ParentConfigName ?? "";
            ActiveConfigurationName = Name;
            return c;
        }

        // AssemblyDoc
        public Component2 AddComponent4(string CompName, string ConfigName, double X, double Y, double Z)
        {
            // The X, Y and Z position is ignored and never stored, unlike in the CAD program,
            // which places the component there.
            if (Type != 2 || !File.Exists(CompName))
                return null;
            string stem = System.IO.Path.GetFileNameWithoutExtension(CompName);
            int n = 1;
            while (Components.Any(k => k.Name2 == stem + "-" + n))
                n++;
            var c = new StandInComponent(this, stem + "-" + n, CompName) { Configuration = ConfigName ?? "" };
            foreach (var conf in Configurations)
                c.Suppression[conf.Name] = conf.Name == ActiveConfigurationName ? 0 : 1;
            Components.Add(c);
            return c;
        }
        /// <summary>
        /// ReplaceAllInstance and ReAttach are ignored: only the selected components change file
        /// and configuration, with nothing re-attached.
        /// </summary>
        public bool ReplaceComponents(string FileName, string ConfigName, bool ReplaceAllInstance, bool ReAttach)
        {
            if (selection.Count == 0)
                return false;
            foreach (var c in selection)
            {
                c.Path = FileName;
                c.Configuration = ConfigName ?? "";
            }
            return true;
        }
        /// <summary>
        /// Nothing is rebuilt here; the call always reports success.
        /// </summary>
        public bool ForceRebuild2(bool TopOnly) { return true; }
        /// <summary>
        /// Only the suppression of the selected components in the active configuration changes;
        /// ConfigurationName and the other options are ignored.
        /// </summary>
        public bool CompConfigProperties4(int Suppression, int Solving, bool Visibility, bool FeatureDetails, string ConfigurationName, bool ExcludeFromBOM)
        {
            foreach (var c in selection)
                c.Suppression[ActiveConfigurationName] = Suppression;
            return selection.Count > 0;
        }
        public object GetComponents(bool ToplevelOnly) { return Components.Cast<object>().ToArray(); }
    }

    public class StandInSheet : Sheet
    {
        internal readonly string Name;
        internal List<string> Views = new List<string>();
        internal StandInSheet(string name) { Name = name; }
        public object GetViews() { return Views.Count == 0 ? null : Views.Cast<object>().ToArray(); }
    }

    /// <summary>A drawing: sheets, each with the models whose views it shows.</summary>
    public class StandInDrawing : StandInDocument, DrawingDoc
    {
        internal readonly List<StandInSheet> Sheets = new List<StandInSheet>();
        private StandInSheet current;
        internal StandInDrawing(SldWorksApp app) : base(app) { }

        protected override IEnumerable<string> Records()
        {
            foreach (var r in base.Records())
                yield return r;
            foreach (var s in Sheets)
                yield return "sheet\t" + s.Name + string.Concat(s.Views.Select(v => "\t" + v));
        }

        private StandInSheet Current
        {
            get
            {
                if (Sheets.Count == 0)
                    Sheets.Add(new StandInSheet("Sheet1"));
                return current ?? (current = Sheets[0]);
            }
        }

        public object GetCurrentSheet() { return Current; }
        public object GetSheetNames() { return Current == null ? null : Sheets.Select(s => (object)s.Name).ToArray(); }
        public bool ActivateSheet(string Name)
        {
            var s = Sheets.FirstOrDefault(k => k.Name == Name);
            if (s != null)
                current = s;
            return s != null;
        }
        /// <summary>
        /// No views are drawn: the model path is only added to the current sheet's list, and both
        /// calls act alike.
        /// </summary>
        public bool Create3rdAngleViews2(string ModelName) { return AddViews(ModelName); }
        public bool InsertModelInPredefinedView(string ModelName) { return AddViews(ModelName); }
        private bool AddViews(string model)
        {
            if (!File.Exists(model))
                return false;
            Current.Views.Add(model);
            return true;
        }
    }
}
