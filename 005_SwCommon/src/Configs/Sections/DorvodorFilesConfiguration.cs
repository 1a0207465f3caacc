using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    /// <summary>
    /// Collection of allowed file objects keyed by ModelId; entries are read as
    /// DorvodorFileConfiguration.
    /// </summary>
    [ConfigCollection("File", ElementsTypeName = "DorvodorFileConfiguration")]
    public class DorvodorFilesConfiguration : BasicConfigCollection
    {
        public override BasicConfigElement CreateNewElement()
        {
            return new DorvodorFileConfiguration();
        }

        /// <summary>
        /// Hides the base indexer to return the file type; the cast throws on a foreign element.
        /// </summary>
        public new DorvodorFileConfiguration this[string name]
        {
            get { return (DorvodorFileConfiguration)this.GetElement(name); }
        }
    }
}
