/*
 * A bill of materials kept as a list of file references whose items are BomLine objects. Lines are
 * added one at a time or copied in from another BomBase. ToQuantityBom builds a new BOM in which
 * each distinct part appears once, with quantities summed and tags joined. The same BomConfig is
 * passed on to the derived BOMs.
 */
using System.Collections.Generic;
using System.Linq;

using SW.Common.FileReferences;

namespace SW.Common.Bom
{
    public class BomBase : FileReferenceList
    {
        public Interfaces.IBomConfiguration BomConfig { get; set; }
        /// <summary>
        /// Casts every stored reference to BomLine and returns a new list on each call, so any
        /// reference of another type makes it throw, and edits to the returned list do not reach
        /// the BOM.
        /// </summary>
        public List<BomLine> Lines { get=> References.Cast<BomLine>().ToList(); }

        public BomBase(Interfaces.IBomConfiguration bomConfig = null)
        {
            BomConfig = bomConfig;
        }

        public BomBase(List<BomLine> list, Interfaces.IBomConfiguration bomConfig) : base(list.Cast<FileReference>().ToList())
        {
            BomConfig = bomConfig;
        }

        public void AddBomLine(BomLine bomLine)
        {
            AddReference(bomLine);
        }

        /// <summary>
        /// Lines with a non-blank FileRefID are grouped by that ID. For example, X×2 tagged R1 and
        /// X×3 tagged R2 become one line X×5 tagged "R1, R2". Manufacturer, Reference and
        /// Attributes are taken from the first line of each group.
        /// </summary>
        public BomBase ToQuantityBom()
        {
            BomBase result = new BomBase(
                Lines.Where(l1 => !string.IsNullOrWhiteSpace(l1.FileRefID)).GroupBy(l => l.FileRefID).Select(grp => new BomLine
                {
                    FileRefID = grp.First().FileRefID,
                    Quantity = grp.Aggregate(0.0, (total, l) => total + l.Quantity),
                    Tag = string.Join(", ", grp.Select(l => l.Tag)),
                    Manufacturer = grp.First().Manufacturer,
                    Reference = grp.First().Reference,
                    Attributes = grp.First().Attributes                  
                }).ToList(), 
                BomConfig);
            // Lines with a blank FileRefID are grouped by GetUniqueID instead, and that ID becomes
            // their FileRefID. These lines are appended after the ID-keyed ones, so they come last
            // in the result.
            BomBase bom2 = new BomBase(
                   Lines.Where(l1 => string.IsNullOrWhiteSpace(l1.FileRefID)).GroupBy(l => l.GetUniqueID()).Select(grp => new BomLine
                   {
                       FileRefID = grp.First().GetUniqueID(),
                       Quantity = grp.Aggregate(0.0, (total, l) => total + l.Quantity),
                       Tag = string.Join(", ", grp.Select(l => l.Tag)),
                       Manufacturer = grp.First().Manufacturer,
                       Reference = grp.First().Reference,
                       Attributes = grp.First().Attributes               
                   }).ToList(),
                BomConfig);
            result.AddFromBom(bom2);
            return result;
        }

        public void AddFromBom(BomBase anotherBom)
        {
            AddFrom(anotherBom);
        }

        /// <summary>
        /// Supplies BomLine as the concrete reference type whenever the base list asks for a new
        /// reference.
        /// </summary>
        public override FileReference NewReference()
        {
            return new BomLine();
        }  
    }
}
