/*
 * One row of a reference comparison, holding the original and modified references, either of which
 * may be null. Same compares quantities, and Added, Removed and Missing read which side is present
 * and whether its file model is linked.
 */
using SW.Common.Logger;
using SW.Common.Interfaces;
using System;

namespace SW.Common.FileReferences
{
    /// <summary>
    /// Class that defines one line of diff list
    /// </summary>
    public class FileReferenceDiff
    {
        public FileReference OriginalReference;
        public FileReference ModifiedReference;

        public FileReferenceDiff(FileReference originalRef, FileReference modifiedRef)
        {
            OriginalReference = originalRef;
            ModifiedReference = modifiedRef;
        }

        /// <summary>
        /// Are references same compatible algorithm
        /// </summary>
        public virtual bool Same
        {
            get
            {
                //different negative defaults mean reference was added or removed
                var orig = (OriginalReference?.Quantity ?? -2.0d);
                var modif = (ModifiedReference?.Quantity ?? -1.0d);
                // E.g. only Modified present with quantity 2 gives orig -2 and modif 2, a
                // difference of 4, so Same is false; both sides absent gives -2 against -1, which
                // is also not the same.
                return Math.Abs(modif-orig) < 0.00001; //one hundred thousandth part of the unit
            }
        }
       
        public bool Changed
        {
            get
            {
                return !Same;
            }
        }
        public bool Added
        {
            get
            {
                return (ModifiedReference != null) && (OriginalReference == null);
            }
        }
        public bool Removed
        {
            get
            {
                return (ModifiedReference == null) && (OriginalReference != null);
            }
        }
        public bool Missing
        {
            get
            {
                if (ModifiedReference != null)
                {
                    // When the modified side exists it decides, and a null file model counts as
                    // unlinked; otherwise the original side decides.
                    return !(ModifiedReference.fileModel?.IsLinked ?? false);
                }
                else
                {
                    return !OriginalReference.fileModel.IsLinked;
                }
            }
        }
    }
}
