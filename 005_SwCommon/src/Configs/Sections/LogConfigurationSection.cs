/*
 * Binds the log section: a destination directory, a StoryDepth number and a severity name, each
 * marked required but given a declared default.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    [ConfigurationSection("log")]
    public class LogConfigurationSection : BasicConfigSection
    {
        /// <summary>
        /// These constants keep the three attribute names in one place for the properties below.
        /// </summary>
        private const string DestinationDirectoryKey = "DestinationDirectory";
        private const string StoryDepthKey = "StoryDepth";
        private const string SeverityKey = "Severity";

        [Configuration(DestinationDirectoryKey, IsRequired = true, DefaultValue = @"%TEMP%\SWE-SWPDM\Logs")]
        public string DestinationDirectory { get; set; }

        [Configuration(StoryDepthKey, IsRequired = true, DefaultValue = 3)]
        public int StoryDepth { get; set; }

        [Configuration(SeverityKey, IsRequired = true, DefaultValue = "All")]
        public string Severity { get; set; }
    }
}
