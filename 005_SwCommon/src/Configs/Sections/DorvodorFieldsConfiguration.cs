using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    /// <summary>
    /// Variables of one context keyed by Name; entries are read as DorvodorFieldContextConfiguration.
    /// </summary>
    [ConfigCollection("Field", ElementsTypeName = "DorvodorFieldContextConfiguration")]
    public class DorvodorFieldsConfiguration : BasicConfigCollection
    {
        public override BasicConfigElement CreateNewElement()
        {
            return new DorvodorFieldContextConfiguration();
        }

        /// <summary>
        /// Hides the base indexer to return the field type; the cast throws on a foreign element.
        /// </summary>
        public new DorvodorFieldContextConfiguration this[string name]
        {
            get { return (DorvodorFieldContextConfiguration)this.GetElement(name); }
        }
    }
}
