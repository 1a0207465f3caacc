/*
 * Defines the user section, keyed by SWPDMConfigManager.USER, whose single element holds a vault
 * name that UserConfigManager reads and writes.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Sections
{
    [ConfigurationSection(SWPDMConfigManager.USER)]
    public class UserConfigurationSection : BasicConfigSection
    {
        [Configuration("Vault")]
        public VaultConfig Vault { get; set; }
    }

    public class VaultConfig : BasicConfigElement
    {
        [Configuration("Name")]
        public string Name { get; set; }        
    }
}
