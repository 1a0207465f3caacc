/*
 * Compares two BOMs line by line, using the base diff list and producing BomLineDiff entries.
 */
using SW.Common.FileReferences;

namespace SW.Common.Bom
{
    public class BomDiffBase : FileReferenceDiffList
    {
        public BomDiffBase()
        {
        }

        public BomDiffBase(BomBase original, BomBase modified) : base(original, modified)
        {
        }

        /// <summary>
        /// Both references are cast to BomLine, so a reference of any other type makes this throw.
        /// </summary>
        protected override FileReferenceDiff NewDiff(FileReference originalRef, FileReference modifiedRef)
        {
            return new BomLineDiff((BomLine)originalRef, (BomLine)modifiedRef);
        }
    }
}
