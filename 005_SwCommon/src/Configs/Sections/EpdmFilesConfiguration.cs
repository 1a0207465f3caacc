/*
 * Collection of Epdm file entries keyed by ModelId. CreateNewElement makes each entry an
 * EpdmFileConfiguration, whose constructor sets ObjectType to File.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    [ConfigCollection("File", ElementsTypeName = "EpdmFileConfiguration")]
    public class EpdmFilesConfiguration : BasicConfigCollection
    {
        public override BasicConfigElement CreateNewElement()
        {
            return new EpdmFileConfiguration();
        }

        /// <summary>
        /// Typed lookup by ModelId for callers.
        /// </summary>
        public new EpdmFileConfiguration this[string name]
        {
            get { return (EpdmFileConfiguration)this.GetElement(name); }
        }
    }
}
