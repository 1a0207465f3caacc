/*
 * Folder object entry in the dorvodor section. Beyond the shared base, it adds two boolean flags
 * named after the string settings of EpdmFolderConfiguration.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    public class DorvodorFolderConfiguration : DorvodorObjectConfigurationBase
    {
        [Configuration("DefaultRootFolder", IsRequired = false)]
        public bool DefaultRootFolder { get; set; }

        [Configuration("FolderPath", IsRequired = false)]
        public bool FolderPath { get; set; }
    }
}
