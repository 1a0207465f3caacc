/*
 * Column names that BomLine and EdaBom use as keys into each CSV row.
 */
namespace SW.Common.Interfaces
{
    public interface IBomConfiguration
    {
        string Function { get; }

        string Location { get; }

        string Quantity { get; }

        string Tag { get; }

        string PartID { get; }

        string ChildModelConfig { get; }
    }
}
