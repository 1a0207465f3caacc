/*
 * Finds the vault name for the current user. It reads the user config file from a folder under the
 * AppData directory. When that file is missing, unreadable or has a blank name, it picks a vault
 * from a supplied list, either the first entry or one the user chooses in a dialog, and writes the
 * choice back to that file. The paths are fixed once in static fields, and each call makes its own
 * file config provider.
 */
using SW.Common.Exceptions;
using SW.Common.Forms;
using SW.Common.Helpers;
using SW.Common.Configs;
using SW.Common.Configs.Providers;
using SW.Common.Configs.Sections;
using SW.Common.Logger;
using System;
using System.Collections.Generic;
using System.IO;

namespace SW.Common.Configs
{
    public class UserConfigManager
    {
        private static Interfaces.ILog logger = LogManager.GetLogger("UserConfigManager");

        public static string userSettingsDir = PathHelper.ResolveEnvVariables(@"%AppData%\SOLIDWORKS\SOLIDWORKS PDM Integrations");
        /// <summary>
        /// Resolves to "user.config" through GetConfigName.
        /// </summary>
        public static string userConfigFileName = SWPDMConfigManager.GetConfigName("user");
        public static string userConfigFullPath = Path.Combine(userSettingsDir, userConfigFileName);
        
        public static string GetVault(bool interactive=true, List<string> existingVaultsList = null) 
        {
            var fileConfigProvider = ConfigProviderFactory.GetFileConfigProvider(userSettingsDir);


            logger.Debug($"Trying to read user configuration file '{userConfigFileName}' from '{userSettingsDir}' directory");

            UserConfigurationSection userConfig = null;
            try
            {
                // A load failure is only logged, so a corrupt or absent file falls through to
                // choosing a vault, just as a blank name does.
                userConfig = fileConfigProvider.LoadConfigSection(userConfigFullPath, SWPDMConfigManager.USER) as UserConfigurationSection;
            }
            catch (Exception ex)
            {
                logger.Debug(ex.ToString());
            }
            if (userConfig != null && !string.IsNullOrWhiteSpace(userConfig.Vault.Name))
            {
                logger.Debug($"Vault name from user configuration is {userConfig.Vault.Name}");
                return userConfig.Vault.Name;
            }

            logger.Debug("User configuration file is not found or vault name is empty in the config.");
            var vaultName = GetVaultNameWithoutConfig(interactive, existingVaultsList);

            // Writes the chosen name back even when it is empty, as after Cancel; a blank name on
            // the next call leads to the same choosing step again.
            SaveUserConfig(vaultName);
            return vaultName;
        }

        public static void SaveUserConfig(string vaultName)
        {
            var fileConfigProvider = ConfigProviderFactory.GetFileConfigProvider(userSettingsDir);

            var userConfig = new UserConfigurationSection();
            userConfig.Vault = new VaultConfig()
            {
                Name = vaultName
            };

            string userConfigString = fileConfigProvider.SerializeSectionToString(userConfig);

            fileConfigProvider.SaveConfig(userConfigFullPath, userConfigString);
        }
        
        private static string GetVaultNameWithoutConfig(bool interactive, List<string> existingVaultsList)
        {
            // A null or empty list throws an IntegrationException, whose message is looked up as a
            // resource key and falls back to the text itself.
            if ((existingVaultsList == null) || (existingVaultsList.Count == 0))
            {
                throw new IntegrationException("List of available vaults is empty. Cannot get any vault");
            }

            // With one vault, or with interactive false, the first entry wins, e.g. ["A","B"] in
            // non-interactive mode gives "A".
            if (existingVaultsList.Count == 1 || !interactive)
            {
                var vaultName = existingVaultsList[0];
                logger.Debug($"There is either one vault or non interactive mode. Using the first vault in the list with name: {vaultName}");

                return vaultName;
            }

            return AskVault(existingVaultsList);
        }
        
        /// <summary>
        /// Blocks on the modal dialog and returns its DlgResult: the picked item on OK, "" on
        /// Cancel, and null if the window is closed any other way.
        /// </summary>
        public static string AskVault(List<string> existingVaultsList, string selectedVault = "")
        {
            logger.Debug($"Asking user to choose the vault interactivly");
            string vaultName = string.Empty;
            var selVaultDlg = new VaultSelection(existingVaultsList, selectedVault);
            selVaultDlg.ShowDialog();
                
            vaultName = selVaultDlg.DlgResult;
            logger.Debug($"User selected vault '{vaultName}'");
          
            return vaultName;
        }
    }
}
