/*
 * File object entry in the dorvodor section. It adds boolean flags whose names echo the string and
 * boolean settings of EpdmFileConfiguration.
 */
using SW.Common.Configs.Attributes;

namespace SW.Common.Configs.Sections
{
    public class DorvodorFileConfiguration : DorvodorObjectConfigurationBase
    {
        [Configuration("SubFolder", IsRequired = false)]
        public bool SubFolder { get; set; }

        [Configuration("Extension", IsRequired = false)]
        public bool Extension { get; set; }

        /// <summary>
        /// DoExportAllowed has a declared default of true, and FileMask one of false.
        /// </summary>
        [Configuration("DoExportAllowed", IsRequired = false, DefaultValue = true)]
        public bool DoExportAllowed { get; set; }

        [Configuration("FileMask", IsRequired = false, DefaultValue = false)]
        public bool FileMask { get; set; }
    }
}
