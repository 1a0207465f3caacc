/*
 * Tracks how many instances of one configuration of a document are used as a child of a parent
 * configuration, and how many of those are suppressed. Every count has an "existing" part
 * (instances already there, which the counting methods never remove) and a total, and the setters
 * enforce bounds between them, throwing localized errors when a request would break them. Each
 * change to the total or suppressed count is announced through the two count events, whose
 * argument classes are at the end of the file. SolidifyComponent folds the current totals into the
 * existing counts, and the ISerializable members write and read all the state under matching keys.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Windows;

namespace TreehouseModel
{
    [Serializable]
    public class ChildComponent : ISerializable
    {
        /// <summary>
        /// Cache for the Configuration property; stays null until the first read asks the document
        /// for it by name.
        /// </summary>
        private Configuration configuration = null;
        public Configuration Parent { get; private set; }
        public DocumentNode Document { get; private set; }
        public String ConfigurationName { get; private set; }
        /// <summary>
        /// Looks the configuration up on Document by ConfigurationName on first access and reuses
        /// that result afterwards, so later changes to the document's configurations are not seen
        /// here.
        /// </summary>
        public Configuration Configuration { get { if (configuration == null) configuration = Document.GetConfiguration(ConfigurationName); return configuration; } }

        /// <summary>
        /// Part of TotalInstanceCount that counts as already existing; SetInstanceCount refuses to
        /// drop the total below it.
        /// </summary>
        public long ExistingInstanceCount { get; private set; }
        public long TotalInstanceCount { get; private set; }
        public long NewInstanceCount { get { return TotalInstanceCount - ExistingInstanceCount; } }
        public long SuppressedCount { get; private set; }
        public long ExistingSuppressedCount { get; private set; }
        public long NewSuppressedCount { get { return SuppressedCount - ExistingSuppressedCount; } }
        /// <summary>
        /// Suppressed and unsuppressed existing instances must both keep their state, so the
        /// suppressed count is kept within the range from MinimumSuppressedCount to
        /// MaximumSuppressedCount.
        /// </summary>
        public long ExistingUnsuppressedCount { get { return ExistingInstanceCount - ExistingSuppressedCount; } }
        public long MinimumSuppressedCount { get { return ExistingSuppressedCount; } }
        /// <summary>
        /// Every instance not fixed as existing-unsuppressed may be suppressed; e.g. total 10,
        /// existing 6, existing suppressed 2 gives existing unsuppressed 4, so the range is 2 to 6.
        /// </summary>
        public long MaximumSuppressedCount { get { return TotalInstanceCount - ExistingUnsuppressedCount; } }

        /// <summary>
        /// Both events carry the new total (or suppressed) count and are raised synchronously
        /// inside the mutating methods.
        /// </summary>
        public event EventHandler<ComponentInstanceCountChangeEventArgs> InstanceCountChanged;
        public event EventHandler<ComponentSuppressedCountChangeEventArgs> SuppressedCountChanged;

        public ChildComponent(DocumentNode document, Configuration parent, String configuration){
            this.ExistingInstanceCount = 0;
            this.TotalInstanceCount = 0;
            this.SuppressedCount = 0;
            this.ExistingSuppressedCount = 0;
            this.Document = document;
            this.Parent = parent;
            this.ConfigurationName = configuration;
        }

        /// <summary>
        /// Takes the total count before the existing count; callers must supply values that already
        /// respect the existing-versus-total bounds, since nothing here checks them.
        /// </summary>
        public ChildComponent(DocumentNode document, Configuration parent, String configuration, long totalInstanceCount, long existingInstanceCount, 
                                    long suppressedCount, long existingSuppressedCount)
        {
            this.ExistingInstanceCount = existingInstanceCount;
            this.TotalInstanceCount = totalInstanceCount;
            this.SuppressedCount = suppressedCount;
            this.ExistingSuppressedCount = existingSuppressedCount;
            this.Document = document;
            this.Parent = parent;
            this.ConfigurationName = configuration;
        }

        /// <summary>
        /// Reads back the keys written by GetObjectData; key names in both methods must stay
        /// identical.
        /// </summary>
        public ChildComponent(SerializationInfo info, StreamingContext context)
        {
            this.Parent = (Configuration)info.GetValue("Parent", typeof(Configuration));
            this.Document = (DocumentNode)info.GetValue("Document", typeof(DocumentNode));
            this.ConfigurationName = info.GetString("ConfigurationName");
            this.ExistingInstanceCount = info.GetInt32("ExistingInstanceCount");
            this.TotalInstanceCount = info.GetInt32("TotalInstanceCount");
            this.SuppressedCount = info.GetInt32("SuppressedCount");
            this.ExistingSuppressedCount = info.GetInt32("ExistingSuppressedCount");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Parent", this.Parent);
            info.AddValue("Document", this.Document);
            info.AddValue("ConfigurationName", this.ConfigurationName);
            info.AddValue("ExistingInstanceCount", this.ExistingInstanceCount);
            info.AddValue("TotalInstanceCount", this.TotalInstanceCount);
            info.AddValue("SuppressedCount", this.SuppressedCount);
            info.AddValue("ExistingSuppressedCount", this.ExistingSuppressedCount);
        }

        /// <summary>
        /// Replaces the document reference with a loaded one for the same file; paths are compared
        /// case-insensitively, and a null, identical or different-file document throws with a
        /// localized message whose resource key is the English text.
        /// </summary>
        internal void SwitchExistingDocumentStubForLoadedExistingDocument(DocumentNode loadedDoc)
        {
            //make sure the new doc is really passed in, is a different object, and is of the same file
            if ((loadedDoc == null) || (this.Document == loadedDoc)
                || (this.Document.ExistingFullPath.ToLowerInvariant() != loadedDoc.ExistingFullPath.ToLowerInvariant()))
                throw new Exception(Application.Current.FindResource("Cannot create nodes from these files.").ToString());
            this.Document = loadedDoc;
        }

        /// <summary>
        /// Makes the current totals count as existing, so later edits can no longer go below them;
        /// returns true if either count rose, and raises no events.
        /// </summary>
        internal bool SolidifyComponent()
        {
            bool changed = false;
            if (this.ExistingInstanceCount < this.TotalInstanceCount)
            {
                this.ExistingInstanceCount = this.TotalInstanceCount;
                changed = true;
            }

            if(this.ExistingSuppressedCount < this.SuppressedCount)
            {
                this.ExistingSuppressedCount = this.SuppressedCount;
                changed = true;
            }
            return changed;
        }
#region Instance Counting Methods

        /// <summary>
        /// Adds instanceCount to the total, and to the existing and suppressed counts as the flags
        /// say.
        /// </summary>
        public void AddInstances(long instanceCount, bool areExistingInstances, bool areSuppressed)
        {
            if(areExistingInstances)
                this.ExistingInstanceCount += instanceCount;

            // The instance event fires before the suppressed counts are updated, so its handlers
            // still see the old suppressed values.
            this.TotalInstanceCount += instanceCount;
            if (InstanceCountChanged != null)
                InstanceCountChanged(this, new ComponentInstanceCountChangeEventArgs(this.TotalInstanceCount));

            if (areSuppressed)
            {
                this.SuppressedCount += instanceCount;

                if (areExistingInstances)
                    this.ExistingSuppressedCount += instanceCount;

                if (SuppressedCountChanged != null)
                    SuppressedCountChanged(this, new ComponentSuppressedCountChangeEventArgs(this.SuppressedCount));
            }
        }

        /// <summary>
        /// Changes the total, rejecting any value other than 1 for drawings and any value below the
        /// existing count; setting the current value returns early without raising an event.
        /// </summary>
        public void SetInstanceCount(int newCount)
        {
            if ((Document.IsDrawing) && (newCount != 1))
                throw new Exception( Application.Current.FindResource( "Drawings cannot have an instance count other than 1.").ToString());

            if (newCount < this.ExistingInstanceCount)
                throw new Exception( Application.Current.FindResource("Cannot make instance count smaller than it was when parent assembly was imported.").ToString());

            if (this.TotalInstanceCount == newCount)
                return;

            this.TotalInstanceCount = newCount;
            if (InstanceCountChanged != null)
                InstanceCountChanged(this, new ComponentInstanceCountChangeEventArgs(this.TotalInstanceCount));

            // Shrinking the total can push the suppressed count above the new maximum; e.g. total
            // 10, existing 6, existing suppressed 2, suppressed 5, set to 8: the maximum becomes 8
            // − 4 = 4, so suppressed is cut to 4.
            if (this.SuppressedCount > this.MaximumSuppressedCount)
            {
                this.SuppressedCount = this.MaximumSuppressedCount;
                if (SuppressedCountChanged != null)
                    SuppressedCountChanged(this, new ComponentSuppressedCountChangeEventArgs(this.SuppressedCount));
            }
        }

        /// <summary>
        /// The total is unchanged, but the event is still raised because the new-instance count now
        /// equals the whole total.
        /// </summary>
        public void ResetExistingInstanceCount()
        {
            this.ExistingInstanceCount = 0;
            if (InstanceCountChanged != null)
                InstanceCountChanged(this, new ComponentInstanceCountChangeEventArgs(this.TotalInstanceCount));
        }

        public void DecrementInstanceCount(long decrementBy)
        {
            this.TotalInstanceCount -= decrementBy;

            if (InstanceCountChanged != null)
                InstanceCountChanged(this, new ComponentInstanceCountChangeEventArgs(this.TotalInstanceCount));

            // Only new suppressed instances are released, at most decrementBy; e.g. suppressed 5,
            // existing suppressed 2, decrementing by 4 releases min(4, 3) = 3, leaving 2.
            long suppressedToRelease = Math.Min(decrementBy, this.SuppressedCount - this.ExistingSuppressedCount);

            if (suppressedToRelease > 0)
            {
                this.SuppressedCount -= suppressedToRelease;
                if(SuppressedCountChanged != null)
                    SuppressedCountChanged(this, new ComponentSuppressedCountChangeEventArgs(this.SuppressedCount));
            }
        }

        /// <summary>
        /// Accepts only values from MinimumSuppressedCount to MaximumSuppressedCount; e.g. total
        /// 10, existing 6, existing suppressed 2 allows 2 to 6, and 7 fails the third check since
        /// 10 − 7 = 3 is less than 4.
        /// </summary>
        public void SetSuppressedInstanceCount(long newSuppressedCount)
        {
            if (newSuppressedCount > this.TotalInstanceCount)
                throw new Exception ( Application.Current.FindResource("Cannot suppress non-existing instances.").ToString());
            else if (newSuppressedCount < this.ExistingSuppressedCount)
                throw new Exception(Application.Current.FindResource("Cannot unsuppress existing, suppressed instances.").ToString());
            else if ((TotalInstanceCount - newSuppressedCount) < ExistingUnsuppressedCount)
                throw new Exception(Application.Current.FindResource("Cannot suppress existing, un-suppressed instances.").ToString());

            this.SuppressedCount = newSuppressedCount;
            if(SuppressedCountChanged != null)
                SuppressedCountChanged(this, new ComponentSuppressedCountChangeEventArgs(this.SuppressedCount));
        }

#endregion

        #region Object Overrides

        /// <summary>
        /// Two components are equal when they share the Document reference and ConfigurationName;
        /// the counts and the parent do not matter.
        /// </summary>
        public override bool Equals(object obj)
        {
            ChildComponent comp = obj as ChildComponent;

            if (comp == null)
                return base.Equals(obj);

            return (this.Document == comp.Document) && (this.ConfigurationName == comp.ConfigurationName);
        }

        public override int GetHashCode()
        {
            // This hash is based on the configuration name, which Equals also compares, so two
            // equal components land in the same hash bucket.
            return (this.ConfigurationName == null) ? 0 : this.ConfigurationName.GetHashCode();
        }

        #endregion
    }

    #region Component Events

    /// <summary>
    /// Argument types for the events raised when children are added, removed or their counts
    /// change.
    /// </summary>
    public class ChildComponentAddedEventArgs : EventArgs
    {
        public ChildComponent ChildAdded {get;private set;}
        public ChildComponentAddedEventArgs(ChildComponent childAdded)
        {
            this.ChildAdded = childAdded;
        }
    }

    public class ChildComponentRemovedEventArgs : EventArgs
    {
        public ChildComponent ChildRemoved { get; private set; }
        public ChildComponentRemovedEventArgs(ChildComponent childRemoved)
        {
            this.ChildRemoved = childRemoved;
        }
    }

    /// <summary>
    /// Holds the total instance count after the change, not the difference.
    /// </summary>
    public class ComponentInstanceCountChangeEventArgs : EventArgs
    {
        public long NewInstanceCount { get; private set; }
        public ComponentInstanceCountChangeEventArgs(long newInstanceCount)
        {
            this.NewInstanceCount = newInstanceCount;
        }
    }

    public class ComponentSuppressedCountChangeEventArgs : EventArgs
    {
        public long NewSuppressedCount { get; private set; }
        public ComponentSuppressedCountChangeEventArgs(long newSuppressedCount)
        { this.NewSuppressedCount = newSuppressedCount; }
    }

    

    #endregion
}
