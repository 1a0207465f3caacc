/*
 * Diff entry for a pair of BOM lines that exposes both sides typed as BomLine. It leaves the
 * comparison to the base FileReferenceDiff.
 */
using SW.Common.FileReferences;

namespace SW.Common.Bom
{

    public class BomLineDiff : FileReferenceDiff
    {
        /// <summary>
        /// Null when the original side is null or is not a BomLine; ModifiedLine works the same
        /// way.
        /// </summary>
        public BomLine OriginalLine
        {
            get => OriginalReference as BomLine;
        }

        public BomLine ModifiedLine
        {
            get => ModifiedReference as BomLine;
        }

        public BomLineDiff(BomLine originalLine, BomLine modifiedLine) : base(originalLine, modifiedLine)
        {
        }

        /// <summary>
        /// Overridden without any change, so sameness is exactly the base file-reference
        /// comparison.
        /// </summary>
        public override bool Same
        {
            get
            {
                return base.Same;
            }
        }
    }
}
