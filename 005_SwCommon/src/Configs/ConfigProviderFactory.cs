using SW.Common.Configs.Providers;

namespace SW.Common.Configs
{
    /// <summary>
    /// Factory for config providers.
    /// </summary>
    public class ConfigProviderFactory
    {
        /// <summary>
        /// Create new file config provider.
        /// </summary>
        /// <param name="configRoot">
        /// Optional path to config folder. If it's not provided parent of the assembly
        /// which uses provider becomes the root.
        /// </param>
        public static BasicConfigProvider GetFileConfigProvider(string configRoot = null)
        {
            return new FileConfigProvider(configRoot);
        }

        /// <summary>
        /// Create new resource config provider.
        /// </summary>
        /// <param name="configRoot">
        /// Optional path to config resource folder. If it's not provided  
        /// the assembly which uses provider becomes the root.
        /// </param>
        public static BasicConfigProvider GetResourceConfigProvider(string configRoot = null)
        {
            return new ResourceConfigProvider(configRoot);
        }

        /// <summary>
        /// Create new vault config provider
        /// </summary>
        public static BasicConfigProvider GetVaultConfigProvider(object epmConnection = null)
        {
            return new VaultConfigProvider(epmConnection);
        }
    }
}
