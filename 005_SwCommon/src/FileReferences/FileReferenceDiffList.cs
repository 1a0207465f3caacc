using SW.Common.Logger;
using SW.Common.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace SW.Common.FileReferences
{
    /// <summary>
    /// Class that implements an algorithm iof diff between two lists
    /// </summary>
    public class FileReferenceDiffList
    {
        private readonly ILog logger = LogManager.GetLogger("BomDiffBase");
        public List<FileReferenceDiff> DiffList = new List<FileReferenceDiff>();

        public FileReferenceDiffList()
        {
        }

        
        /// <summary>
        /// Constructor that makes the diff by Join of the original and modified lists
        /// </summary>
        /// <param name="original">list of original</param>
        /// <param name="modified">list with modifications</param>
        public FileReferenceDiffList(FileReferenceList original, FileReferenceList modified)
        {
            // Either list may be null; a null list contributes no rows of its own kind.
            logger.Debug($"{nameof(FileReferenceDiffList)}: Comparing References. Original size: {original?.References.Count}, modified size: {modified?.References.Count}");
            //If there is nothing to compare make empty list
            if ((original != null) && (modified != null))
            {
                // Inner join on FileRefID. Modified references with an empty ID are dropped from
                // the join, so they fall through to the added pass. Several originals sharing one
                // ID yield one row per pair.
                DiffList = (from mod in modified.References.Distinct().Where(mod => !string.IsNullOrEmpty(mod.FileRefID))
                            join ori in original.References.Distinct()
                            on mod.FileRefID
                            equals ori.FileRefID
                            select NewDiff(ori, mod)).ToList();
            }
            else
            {
                DiffList = new List<FileReferenceDiff>();
            }

            //Lets find the components that are new and didn't have intersecions by any exising components. So we can'f find them by join.
            //These components are new in compare to previous pdf bom and assembly bom. We need to add them here
            if (modified != null)
            {
                // Except works on reference identity unless FileReference equality is overridden;
                // anything not already paired on the modified side becomes an added row.
                var addedReferences = modified.References.Except(DiffList.Select(cp => cp.ModifiedReference));
                foreach (var reference in addedReferences)
                {
                    DiffList.Add(NewDiff(null, reference));
                }
            }

            //Vice versa logic, find components that are missing in the new compare to previous pdf bom and assembly bom. We need to add them here
            if (original != null)
            {
                // Every original not yet paired becomes a removed row. The added pass put only
                // nulls into OriginalReference, so it does not affect this set.
                var removedReferences = original.References.Except(DiffList.Select(cp => cp.OriginalReference));
                foreach (var reference in removedReferences)
                {
                    DiffList.Add(NewDiff(reference, null));
                }
            }
            logger.Debug($"{nameof(FileReferenceDiffList)}: Diff size: {DiffList.Count}, Diff Changed state: {Changed}");
        }

        /// <summary>
        /// Internal fabric method that generates diff
        /// is used inside the construstor
        /// </summary>
        /// <param name="originalRef">left reference</param>
        /// <param name="modifiedRef">right reference</param>
        /// <returns>Diff object</returns>
        protected virtual FileReferenceDiff NewDiff(FileReference originalRef, FileReference modifiedRef)
        {
            return new FileReferenceDiff(originalRef, modifiedRef);
        }
        /// <summary>
        /// Returns state if the collections have changes
        /// </summary>
        public bool Changed
        {
            get
            {
                //Have some difference with any diffed element inside
                return DiffList.Any(c => c.Changed); 
            }
        }
    }
}
