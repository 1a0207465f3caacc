/*
 * Wraps a list of FileReference objects and finds entries by FileRefID, using plain string
 * equality and taking the first match. Another list can be taken in three ways: by sharing its
 * objects, by cloning them, or by adding only ids not yet present. AddReference and NewReference
 * are virtual, so subclasses can change how entries are added or created.
 */
using SW.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Text;

namespace SW.Common.FileReferences
{
    /// <summary>
    /// List of reference objects
    /// </summary>
    public class FileReferenceList
    {
        public List<FileReference> References = new List<FileReference>();

        public FileReferenceList()
        {
        }

        public FileReferenceList(List<FileReference> refs)
        {
            // Keeps the passed list itself, so later changes made through either holder show in
            // both.
            References = refs;
        }

        public virtual void AddReference(FileReference reference)
        {
            References.Add(reference);
        }

        public virtual FileReference NewReference()
        {
            return new FileReference();
        }

        public int Count()
        {
            return References.Count;
        }

        public FileReference FindReference(string fileRefId)
        {
            FileReference val = null;
            foreach (var reference in References)
            {
                // Uses plain == on strings, so ids are case-sensitive and a null id matches an
                // entry whose id is null.
                if (reference.FileRefID == fileRefId)
                {
                    val = reference;
                    break;
                }
            }
            return val;
        }

        public bool RemoveReference(string fileRefId)
        {
            // When no entry matches, Remove receives null and returns false unless the list holds
            // a null entry.
            return References.Remove(FindReference(fileRefId));
        }

        public void Clear()
        {
            References.Clear();
        }

        public bool Contains(string fileRefId)
        {
            return FindReference(fileRefId) != null;
        }

        public void AddFrom(FileReferenceList anotherReferenceList)
        {
            if ((anotherReferenceList != null) && (anotherReferenceList.References != null))
            {
                for (int i = 0; i < anotherReferenceList.References.Count; ++i)
                {
                    AddReference(anotherReferenceList.References[i]);
                }
            }
        }

        public void CopyFrom(FileReferenceList anotherReferenceList)
        {
            if ((anotherReferenceList != null) && (anotherReferenceList.References != null))
            {
                for (int i = 0; i < anotherReferenceList.References.Count; ++i)
                {
                    // Clone is MemberwiseClone, so each copy shares its fileModel with the source
                    // entry.
                    AddReference(anotherReferenceList.References[i].Clone() as FileReference);
                }
            }
        }

        public void MergeWith(FileReferenceList anotherReferenceList)
        {
            if ((anotherReferenceList != null) && (anotherReferenceList.References != null))
            {
                for (int i = 0; i < anotherReferenceList.References.Count; ++i)
                {
                    // Checks against the list as it grows, so duplicate ids in the incoming list
                    // are added only once, e.g. incoming A, A, B into an empty list gives A, B.
                    if (!Contains(anotherReferenceList.References[i].FileRefID))
                    {
                        AddReference(anotherReferenceList.References[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Property returns String with all references information for logger
        /// </summary>
        public virtual string GetReferencesInfoString()
        {
            StringBuilder information = new StringBuilder();
            foreach (var reference in References)
            {
                information.AppendLine(reference.InformationString);
            }

            return information.ToString();
        }

    }
}
