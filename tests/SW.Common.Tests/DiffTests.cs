/*
 * Loads two EdaBom objects from semicolon-separated report files and checks that BomDiffBase sorts
 * their lines into same, changed, added and removed entries. It also checks that
 * FileReferenceDiffList flags a change when one list lacks a reference, and no change for a list
 * compared with itself.
 */
using System.Linq;
using SW.Common.Bom;
using SW.Common.Configs.Sections;
using SW.Common.FileReferences;
using Xunit;

namespace SW.Common.Tests
{
    public class DiffTests
    {
        /// <summary>
        /// Load maps Tag, Location, Quantity and PartID by name; the tests still read Reference
        /// from the loaded lines.
        /// </summary>
        const string Header = "Tag;Location;Quantity;PartID;Manufacturer;Reference";

        /// <summary>
        /// Writes the header and the rows, joined by newlines, into one file and loads it; the
        /// assert fails the test at once if the report does not parse, before any diff runs.
        /// </summary>
        static EdaBom Load(TempFolder dir, string name, params string[] rows)
        {
            var bom = new EdaBom(new SweBomConfiguration { Location = "Location", Quantity = "Quantity", Tag = "Tag", PartID = "PartID" });
            Assert.True(bom.LoadFromReportFile(dir.File(name, Header + "\n" + string.Join("\n", rows))));
            return bom;
        }

        [Fact]
        public void BomsFromReportsDiffIntoAddedRemovedAndChangedLines()
        {
            using (var dir = new TempFolder())
            {
                // Trace: K1 is equal in both, K2 keeps its part but goes from quantity 2 to 3, K3
                // is only in the original and K4 only in the modified, giving the four entries
                // counted below.
                var original = Load(dir, "a.csv", "K1;L1;1;P1;ACME;R-1", "K2;L1;2;P2;ACME;R-2", "K3;L2;1;P3;ACME;R-3");
                var modified = Load(dir, "b.csv", "K1;L1;1;P1;ACME;R-1", "K2;L1;3;P2;ACME;R-2", "K4;L2;1;P4;ACME;R-4");
                Assert.Equal("L1", original.Lines[0].Location);

                // The cast exposes the Same, Changed, Added and Removed flags of each entry.
                var diff = new BomDiffBase(original, modified).DiffList.Cast<BomLineDiff>().ToList();

                Assert.Equal(4, diff.Count);
                Assert.True(diff.Single(d => d.Same).ModifiedLine.Reference == "R-1");
                // Added and removed entries are filtered out so that only K2's quantity change can
                // match Single.
                Assert.Equal("R-2", diff.Single(d => d.Changed && !d.Added && !d.Removed).ModifiedLine.Reference);
                Assert.Equal("R-4", diff.Single(d => d.Added).ModifiedLine.Reference);
                // A removed entry is read through OriginalLine, since that line exists only on the
                // original side.
                Assert.Equal("R-3", diff.Single(d => d.Removed).OriginalLine.Reference);
            }
        }

        [Fact]
        public void FileReferenceListsDiffByIdAndQuantity()
        {
            // The original holds a and b, the modified only a, so b must come out as removed.
            var original = new FileReferenceList();
            original.AddReference(new FileReference { FileRefID = "a.sldprt", Quantity = 1 });
            original.AddReference(new FileReference { FileRefID = "b.sldprt", Quantity = 1 });
            var modified = new FileReferenceList();
            modified.AddReference(new FileReference { FileRefID = "a.sldprt", Quantity = 1 });

            var diff = new FileReferenceDiffList(original, modified);

            Assert.True(diff.Changed);
            Assert.Equal("b.sldprt", diff.DiffList.Single(d => d.Removed).OriginalReference.FileRefID);
            Assert.False(new FileReferenceDiffList(modified, modified).Changed);
        }
    }
}
