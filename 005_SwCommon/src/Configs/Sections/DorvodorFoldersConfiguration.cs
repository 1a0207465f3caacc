using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    /// <summary>
    /// Collection of allowed folder objects keyed by ModelId; each entry read from the
    /// configuration is an DorvodorFolderConfiguration.
    /// </summary>
    [ConfigCollection("Folder", ElementsTypeName = "DorvodorFolderConfiguration")]
    public class DorvodorFoldersConfiguration : BasicConfigCollection
    {
        public override BasicConfigElement CreateNewElement()
        {
            return new DorvodorFolderConfiguration();
        }

        /// <summary>
        /// Hides the base indexer to return the folder type; the cast throws on a foreign element.
        /// </summary>
        public new DorvodorFolderConfiguration this[string name]
        {
            get { return (DorvodorFolderConfiguration)this.GetElement(name); }
        }
    }
}
