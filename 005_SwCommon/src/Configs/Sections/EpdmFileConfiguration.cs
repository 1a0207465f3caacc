/*
 * File entry of the Epdm mapping. The constructor fixes ObjectType to File, and the attributes add
 * an extension, a virtual flag, a subfolder, BOM settings, an export switch and a file mask.
 */
using SW.Common.Configs.Attributes;

namespace SW.Common.Configs.Sections
{
    public class EpdmFileConfiguration : EpdmObjectConfigurationBase
    {
        /// <summary>
        /// ObjectType has a protected setter and no Configuration attribute, so this constructor is
        /// where it gets its value. GetTargetContext passes that value on.
        /// </summary>
        public EpdmFileConfiguration()
        {
            ObjectType = MappingObjectType.File;
        }

        [Configuration("Extension", IsRequired = false)]
        public string Extension { get; set; }

        [Configuration("IsVirtual", IsRequired = false, DefaultValue = false)]
        public bool IsVirtual { get; set; }

        [Configuration("SubFolder", IsRequired = false)]
        public string SubFolder { get; set; }

        [Configuration("Bom")]
        public EpdmBomConfiguration Bom { get; set; }

        [Configuration("DoExport", IsRequired = false, DefaultValue = true)]
        public bool DoExport { get; set; }

        [Configuration("FileMask", IsRequired = false, DefaultValue = "")]
        public string FileMask { get; set; }
    }
}
