/*
 * Folder entry of the Epdm mapping. The constructor sets ObjectType to Folder, which
 * GetTargetContext passes on, and two optional strings give a default root folder and a folder
 * path.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    public class EpdmFolderConfiguration : EpdmObjectConfigurationBase
    {
        public EpdmFolderConfiguration()
        {
            ObjectType = MappingObjectType.Folder;
        }
        [Configuration("DefaultRootFolder", IsRequired = false)]
        public string DefaultRootFolder { get; set; }

        [Configuration("FolderPath", IsRequired = false)]
        public string FolderPath { get; set; }
    }
}
