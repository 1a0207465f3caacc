/*
 * Binds the dorvodor section: folder and file objects keyed by ModelId, and contexts whose fields
 * describe variables. The two finders are the lookups other code uses: one searches both object
 * collections, the other goes from a context to one of its fields.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    [ConfigurationSection("dorvodor")]
    public class DorvodorConfigurationSection : BasicConfigSection
    {
        [Configuration("Folders")]
        public DorvodorFoldersConfiguration Folders { get; set; }

        [Configuration("Files")]
        public DorvodorFilesConfiguration Files { get; set; }

        [Configuration("Contexts")]
        public DorvodorContextsConfiguration Contexts { get; set; }

        /// <summary>
        /// Folders take precedence, so a ModelId present in both collections yields the folder.
        /// Otherwise the file lookup result is returned as it comes.
        /// </summary>
        public DorvodorObjectConfigurationBase FindObjectByModelId(string modelId)
        {
            DorvodorObjectConfigurationBase folder = Folders[modelId];
            if (folder != null)
                return folder;

            DorvodorObjectConfigurationBase file = Files[modelId];
            return file;
        }

        /// <summary>
        /// A missing context, or a context without Fields, gives null through the
        /// null-conditional operator.
        /// </summary>
        public DorvodorFieldContextConfiguration FindVariableConfiguration(string context, string variable)
        {
            return Contexts[context]?.Fields?[variable];
        }
    }
}
