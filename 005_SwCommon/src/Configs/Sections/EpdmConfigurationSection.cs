/*
 * Describes the EPDM section as attributed properties: a required flag plus folder and file
 * collections. EpdmFoldersConfiguration creates EpdmFolderConfiguration elements under the
 * "Folder" tag and offers a typed lookup by name.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    /// <summary>
    /// EPDM configuration section.
    /// </summary>
    [ConfigurationSection(SWPDMConfigManager.EPDM)]
    public class EpdmConfigurationSection : BasicConfigSection
    {
        /// <summary>
        /// SetupDefaultVaues assigns false here by converting the DefaultValue through
        /// Convert.ChangeType.
        /// </summary>
        [Configuration("EnsureFileIsNotDeleted", IsRequired = true, DefaultValue=false)]
        public bool EnsureFileIsNotDeleted { get; set; }

        [Configuration("Folders")]
        public EpdmFoldersConfiguration Folders { get; set; }

        [Configuration("Files")]
        public EpdmFilesConfiguration Files { get; set; }
    }

    /// <summary>
    /// Collection of EpdmFolderConfiguration classes.
    /// </summary>
    [ConfigCollection("Folder", ElementsTypeName = "EpdmFolderConfiguration")]
    public class EpdmFoldersConfiguration : BasicConfigCollection
    {
        public override BasicConfigElement CreateNewElement()
        {
            return new EpdmFolderConfiguration();
        }

        #region Indexers
        /// <summary>
        /// Gets configuration element of the specified name.
        /// </summary>
        public EpdmFolderConfiguration this[string name]
        {
            get
            {
                // The cast expects the stored element to be an EpdmFolderConfiguration, which
                // CreateNewElement supplies.
                return (EpdmFolderConfiguration)GetElement(name);
            }
        }
        #endregion
    }   
}
