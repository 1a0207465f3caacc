using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using TreehouseFileInterface;
using TreehouseObjectLib;

namespace TreehouseModel
{
    /// <summary>
    /// One configuration of a document in the tree: its place among the document's configurations
    /// (parent and children), its own custom properties, and the child components it holds, kept
    /// per child document and child configuration name.
    /// </summary>
    [Serializable]
    public class Configuration : ISerializable
    {
        private readonly List<Configuration> childConfigurations = new List<Configuration>();
        private readonly Dictionary<DocumentNode, Dictionary<string, ChildComponent>> childDocuments = new Dictionary<DocumentNode, Dictionary<string, ChildComponent>>();
        private readonly HashSet<CustomProperty> customProperties = new HashSet<CustomProperty>();
        private readonly List<DocumentNode> drawings = new List<DocumentNode>();

        public DocumentNode Document { get; private set; }
        public string Name { get; private set; }
        public string ParentConfigurationName { get; private set; }
        public Configuration ParentConfiguration { get; private set; }
        public bool IsExisting { get; private set; }
        public bool IsSpeedPak { get; private set; }
        /// <summary>The configuration this one was copied from when it was added as a new one.</summary>
        public string CopiedNewConfigurationFrom { get; private set; }
        /// <summary>How many instances the tree shows of this configuration where it is drawn.</summary>
        [field: NonSerialized]
        public long InstanceCount { get; set; }

        [field: NonSerialized]
        public event EventHandler<ChildComponentAddedEventArgs> ChildAdded;
        [field: NonSerialized]
        public event EventHandler<ChildComponentRemovedEventArgs> ChildRemoved;
        [field: NonSerialized]
        public event EventHandler DrawingsChanged;

        public Configuration(DocumentNode document, string name, string parentName, bool isExisting, bool isSpeedPak)
        {
            Document = document;
            Name = name;
            ParentConfigurationName = parentName ?? "";
            IsExisting = isExisting;
            IsSpeedPak = isSpeedPak;
            CopiedNewConfigurationFrom = "";
        }

        public IEnumerable<Configuration> ChildConfigurations { get { return childConfigurations; } }
        public Dictionary<DocumentNode, Dictionary<string, ChildComponent>> ChildDocuments { get { return childDocuments; } }
        public HashSet<CustomProperty> CustomProperties { get { return customProperties; } }
        public ICollection<DocumentNode> Drawings { get { return drawings; } }
        /// <summary>The place of this configuration in a depth-first walk of the document's configuration trees.</summary>
        public int ConfigurationOrder { get { return Document.GetOrderOfConfig(Name); } }

        #region ISerializable

        protected Configuration(SerializationInfo info, StreamingContext context)
        {
            Document = (DocumentNode)info.GetValue("Document", typeof(DocumentNode));
            Name = info.GetString("Name");
            ParentConfigurationName = info.GetString("ParentConfigurationName");
            ParentConfiguration = (Configuration)info.GetValue("ParentConfiguration", typeof(Configuration));
            IsExisting = info.GetBoolean("IsExisting");
            CopiedNewConfigurationFrom = info.GetString("CopiedNewConfigurationFrom");
            childConfigurations = (List<Configuration>)info.GetValue("childConfigurations", typeof(List<Configuration>));
            childDocuments = (Dictionary<DocumentNode, Dictionary<string, ChildComponent>>)info.GetValue("childDocuments", typeof(Dictionary<DocumentNode, Dictionary<string, ChildComponent>>));
            customProperties = (HashSet<CustomProperty>)info.GetValue("customProperties", typeof(HashSet<CustomProperty>));
            drawings = (List<DocumentNode>)info.GetValue("drawings", typeof(List<DocumentNode>));
            // SpeedPak configurations came with Version0010; older streams have none.
            if (SerializationHelper.Singleton.Version >= SerializationHelper.FileVersion.Version0010)
                IsSpeedPak = info.GetBoolean("IsSpeedPak");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Document", Document);
            info.AddValue("Name", Name);
            info.AddValue("ParentConfigurationName", ParentConfigurationName);
            info.AddValue("ParentConfiguration", ParentConfiguration);
            info.AddValue("IsExisting", IsExisting);
            info.AddValue("CopiedNewConfigurationFrom", CopiedNewConfigurationFrom);
            info.AddValue("childConfigurations", childConfigurations);
            info.AddValue("childDocuments", childDocuments);
            info.AddValue("customProperties", customProperties);
            info.AddValue("drawings", drawings);
            info.AddValue("IsSpeedPak", IsSpeedPak);
        }

        #endregion

        #region Configuration tree

        public void AddChildConfiguration(Configuration child)
        {
            if (!childConfigurations.Contains(child))
                childConfigurations.Add(child);
            child.ParentConfiguration = this;
        }

        public void RemoveChildConfiguration(string name)
        {
            Configuration child = childConfigurations.FirstOrDefault(c => c.Name == name);
            if (child == null)
                return;
            childConfigurations.Remove(child);
            child.ParentConfiguration = null;
        }

        /// <summary>
        /// Gives a new configuration the properties and children of the one it is made from; every
        /// instance copied is new to this configuration.
        /// </summary>
        public void CopyContentsOfConfiguration(Configuration from)
        {
            CopiedNewConfigurationFrom = from.Name;
            foreach (CustomProperty prop in from.CustomProperties)
                customProperties.Add(prop.Copy());
            foreach (ChildComponent comp in from.ChildComponents().ToList())
            {
                AddChild(comp.Document, comp.ConfigurationName, false, comp.TotalInstanceCount, false);
                if (comp.SuppressedCount > 0)
                    GetComponent(comp.Document, comp.ConfigurationName).SetSuppressedInstanceCount(comp.SuppressedCount);
            }
        }

        #endregion

        #region Custom properties

        public void SetCustomProperties(List<UnparsedCustomProperty> rawProps)
        {
            Document.SetCustomProperties(rawProps, customProperties);
        }

        #endregion

        #region Child components

        private ChildComponent GetComponent(DocumentNode child, string childConfig)
        {
            Dictionary<string, ChildComponent> byConfig;
            ChildComponent comp;
            if (childDocuments.TryGetValue(child, out byConfig) && byConfig.TryGetValue(childConfig, out comp))
                return comp;
            return null;
        }

        public IEnumerable<ChildComponent> ChildComponents()
        {
            foreach (var pair in childDocuments)
                foreach (var comp in pair.Value)
                    yield return comp.Value;
        }

        public IEnumerable<ChildComponent> ChildComponentsForDocument(DocumentNode child)
        {
            Dictionary<string, ChildComponent> byConfig;
            if (childDocuments.TryGetValue(child, out byConfig))
                foreach (var comp in byConfig)
                    yield return comp.Value;
        }

        /// <summary>The components of one child document, by its configuration name.</summary>
        public Dictionary<string, ChildComponent> GetChildComponent(DocumentNode child, string childConfig)
        {
            Dictionary<string, ChildComponent> byConfig;
            childDocuments.TryGetValue(child, out byConfig);
            return byConfig;
        }

        public void AddChild(DocumentNode child, string childConfig, bool isSuppressed, long instanceCount, bool isExistingComponent)
        {
            ChildComponent comp;
            // The importer reads configurations in parallel, and each adds the same child
            // documents, so the child's parent relationships are changed under its lock.
            lock (child)
            {
                comp = GetComponent(child, childConfig);
                if (comp != null)
                {
                    comp.AddInstances(instanceCount, isExistingComponent, isSuppressed);
                    if (!isExistingComponent)
                        Changed();
                    return;
                }
                comp = new ChildComponent(child, this, childConfig);
                comp.AddInstances(instanceCount, isExistingComponent, isSuppressed);
                Dictionary<string, ChildComponent> byConfig;
                if (!childDocuments.TryGetValue(child, out byConfig))
                    childDocuments[child] = byConfig = new Dictionary<string, ChildComponent>();
                byConfig[childConfig] = comp;
                child.AddParentChildRelationship(this, comp);
            }
            if (child.IsDrawing && !drawings.Contains(child))
            {
                drawings.Add(child);
                DrawingsChanged?.Invoke(this, EventArgs.Empty);
            }
            if (!isExistingComponent)
                Changed();
            ChildAdded?.Invoke(this, new ChildComponentAddedEventArgs(comp));
        }

        private void RemoveComponent(ChildComponent comp)
        {
            Dictionary<string, ChildComponent> byConfig = childDocuments[comp.Document];
            byConfig.Remove(comp.ConfigurationName);
            if (byConfig.Count == 0)
            {
                childDocuments.Remove(comp.Document);
                if (drawings.Remove(comp.Document))
                    DrawingsChanged?.Invoke(this, EventArgs.Empty);
            }
            comp.Document.RemoveParentChildRelationship(this, comp);
            ChildRemoved?.Invoke(this, new ChildComponentRemovedEventArgs(comp));
        }

        /// <summary>Removes instances; a component left with none leaves the configuration.</summary>
        public void DecrementChild(DocumentNode child, string childConfig, long decrementBy)
        {
            ChildComponent comp = GetComponent(child, childConfig);
            if (comp == null || decrementBy <= 0)
                return;
            comp.DecrementInstanceCount(decrementBy);
            if (comp.TotalInstanceCount <= 0)
                RemoveComponent(comp);
            Changed();
        }

        public void IncrementSuppressionCountOfChild(DocumentNode child, string childConfig, long count, bool recordChange)
        {
            ChildComponent comp = GetComponent(child, childConfig);
            if (comp == null || count <= 0)
                return;
            SetSuppressionCountOfChild(child, childConfig, Math.Min(comp.SuppressedCount + count, comp.MaximumSuppressedCount), recordChange);
        }

        public void SetSuppressionCountOfChild(DocumentNode child, string childConfig, long suppressedCount, bool recordChange)
        {
            ChildComponent comp = GetComponent(child, childConfig);
            if (comp == null)
                return;
            comp.SetSuppressedInstanceCount(suppressedCount);
            if (recordChange)
                Changed();
        }

        public void RemoveChildWithAllConfigurations(DocumentNode child)
        {
            foreach (ChildComponent comp in ChildComponentsForDocument(child).ToList())
                RemoveComponent(comp);
            Changed();
        }

        public long GetInstanceCountOfConfiguration(Configuration childConfig)
        {
            ChildComponent comp = GetComponent(childConfig.Document, childConfig.Name);
            return comp == null ? 0 : comp.TotalInstanceCount;
        }

        /// <summary>
        /// Only instances added since import can be removed, except of a drawing: a drawing cannot
        /// be suppressed, so all of its instances can be removed.
        /// </summary>
        public long GetNumberOfChildInstancesThatCanBeRemoved(DocumentNode child, string childConfig)
        {
            ChildComponent comp = GetComponent(child, childConfig);
            if (comp == null)
                return 0;
            return child.IsDrawing ? comp.TotalInstanceCount : comp.NewInstanceCount;
        }

        public long GetNumberOfNewSuppressedInstancesOfDocument(DocumentNode child)
        {
            return ChildComponentsForDocument(child).Sum(c => c.NewSuppressedCount);
        }

        /// <summary>Removes up to count new suppressed instances of the document, which every configuration has.</summary>
        public void RemoveSomeRedundantSuppressedComponents(DocumentNode child, long count)
        {
            foreach (ChildComponent comp in ChildComponentsForDocument(child).ToList())
            {
                if (count <= 0)
                    break;
                long remove = Math.Min(count, comp.NewSuppressedCount);
                if (remove <= 0)
                    continue;
                DecrementChild(child, comp.ConfigurationName, remove);
                count -= remove;
            }
        }

        public bool ContainsNewInstancesOfDocument(DocumentNode child)
        {
            return ChildComponentsForDocument(child).Any(c => c.NewInstanceCount > 0);
        }

        public Dictionary<DocumentNode, long> GetDocumentInstanceCounts()
        {
            var counts = new Dictionary<DocumentNode, long>();
            foreach (var pair in childDocuments)
                counts[pair.Key] = pair.Value.Values.Sum(c => c.TotalInstanceCount);
            return counts;
        }

        private void Changed()
        {
            Document.AddConfigurationThatContainsChange(this);
        }

        #endregion

        #region Export, open and reload

        /// <summary>
        /// After an export every instance and the configuration itself count as existing. Returns
        /// true when something changed.
        /// </summary>
        public bool SolidifyConfiguration(bool isExistingDocument)
        {
            bool changed = false;
            if (isExistingDocument && !IsExisting)
            {
                IsExisting = true;
                changed = true;
            }
            foreach (ChildComponent comp in ChildComponents())
                changed = comp.SolidifyComponent() || changed;
            if (isExistingDocument)
                Document.RemoveConfigurationThatContainsChange(this);
            return changed;
        }

        /// <summary>
        /// Runs the child documents' own reading after a saved tree is opened, and points the
        /// components of an existing child at the document loaded from its file.
        /// </summary>
        public void RunPostDeserializationProcesses(SWDocumentImporter importer, AppSettings settings)
        {
            foreach (DocumentNode child in childDocuments.Keys.ToList())
            {
                child.RunPostDeserializationProcesses(importer, settings);
                DocumentNode loaded = child.CorrespondingLoadedDocument;
                if (loaded == null || loaded == child)
                    continue;
                Dictionary<string, ChildComponent> byConfig = childDocuments[child];
                childDocuments.Remove(child);
                childDocuments[loaded] = byConfig;
                int drawingIndex = drawings.IndexOf(child);
                if (drawingIndex >= 0)
                    drawings[drawingIndex] = loaded;
                foreach (ChildComponent comp in byConfig.Values)
                {
                    comp.SwitchExistingDocumentStubForLoadedExistingDocument(loaded);
                    loaded.AddParentChildRelationship(this, comp);
                }
            }
        }

        /// <summary>
        /// Brings the changes that a saved stub of this configuration holds (properties, added
        /// instances and suppressions, new children) into this configuration read from the file:
        /// each component ends with the instances it has in the file plus those the stub added.
        /// </summary>
        public void IncorporateChangesFromStub(Configuration stub, SWDocumentImporter importer, AppSettings settings)
        {
            if (stub == null)
                return;
            if (stub.customProperties.Count > 0)
            {
                customProperties.Clear();
                foreach (CustomProperty prop in stub.customProperties)
                    customProperties.Add(prop.Copy());
            }
            foreach (ChildComponent stubComp in stub.ChildComponents().ToList())
            {
                // A saved child that stands for a file is matched to the child read from the file;
                // one that the file does not hold (added in the tree) is read from its own file, and
                // a child new in the tree is read on; both join this configuration.
                DocumentNode child = stubComp.Document;
                if (!child.IsStub)
                    child.RunPostDeserializationProcesses(importer, settings);
                else
                {
                    child = childDocuments.Keys.FirstOrDefault(d => string.Equals(d.ExistingFullPath, stubComp.Document.ExistingFullPath, StringComparison.OrdinalIgnoreCase));
                    if (child == null)
                    {
                        stubComp.Document.RunPostDeserializationProcesses(importer, settings);
                        child = stubComp.Document.CorrespondingLoadedDocument;
                    }
                }
                ChildComponent comp = GetComponent(child, stubComp.ConfigurationName);
                long change = (comp == null ? 0 : comp.ExistingInstanceCount) + stubComp.NewInstanceCount - (comp == null ? 0 : comp.TotalInstanceCount);
                if (change > 0)
                    AddChild(child, stubComp.ConfigurationName, false, change, false);
                else if (change < 0)
                    DecrementChild(child, stubComp.ConfigurationName, -change);
                comp = GetComponent(child, stubComp.ConfigurationName);
                if (comp != null)
                {
                    long suppressed = comp.ExistingSuppressedCount + stubComp.NewSuppressedCount;
                    suppressed = Math.Max(comp.MinimumSuppressedCount, Math.Min(suppressed, comp.MaximumSuppressedCount));
                    if (suppressed != comp.SuppressedCount)
                        comp.SetSuppressedInstanceCount(suppressed);
                }
            }
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// A configuration is known by its name within its document. The saved stub of an existing
        /// document and the document read from the same file are one document, so the changed
        /// configurations that a read document takes over from its stub leave when its own are solidified.
        /// </summary>
        public override bool Equals(object obj)
        {
            Configuration other = obj as Configuration;
            return other != null && other.Name == Name && (other.Document == Document ||
                ((Document.IsStub || other.Document.IsStub) && Document.ExistingFullPath != ""
                 && string.Equals(Document.ExistingFullPath, other.Document.ExistingFullPath, StringComparison.OrdinalIgnoreCase)));
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }
    }
}
