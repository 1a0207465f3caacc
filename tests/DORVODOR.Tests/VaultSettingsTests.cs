/*
 * Each test builds a throwaway vault in the temp folder. It makes a root named after a random
 * vault name, with a Library\LibA folder and a .vault-data.xml that declares two variables and one
 * serial generator, and points EPDM_VAULT_ROOT at that root. The tests then connect through
 * EpdmConnectionManager. They check what the connection lists and that an unknown name stays
 * unconnected. They check that settings saved through the vault provider come back when
 * SWPDMConfigManager.Init runs again on a fresh connection, and that the file provider reads what
 * an export wrote. SWPDMConfigManager keeps the loaded settings in static state, so every test
 * that reads settings through it calls Init first.
 */
using System;
using System.IO;
using epdmconnector;
using SW.Common.Configs;
using SW.Common.Configs.Providers;
using SW.Common.Configs.Sections;
using SW.Common.Helpers;
using Xunit;

namespace DORVODOR.Tests
{
    /// <summary>
    /// The jobs under DORVODOR's main window that load no WPF type: the vault connection, the
    /// settings kept in the vault (Apply, start-up) and the settings files (Export, Import).
    /// </summary>
    public class VaultSettingsTests : IDisposable
    {
        private readonly string _vaultRoot;
        /// <summary>
        /// Eight hex digits of a new Guid, as in Vault1a2b3c4d, give each test instance its own
        /// vault name and so its own folder under the temp path.
        /// </summary>
        private readonly string _vaultName = "Vault" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public VaultSettingsTests()
        {
            _vaultRoot = Path.Combine(Path.GetTempPath(), _vaultName);
            // CreateDirectory makes the root and Library\LibA in one call; LibA is the library
            // that AppliedSettingsComeBackOnTheNextStart later names in the settings.
            Directory.CreateDirectory(Path.Combine(_vaultRoot, "Library", "LibA"));
            // The connection test expects these back in this order: Description then Number as
            // variables, and DrawingNo alone as a serial generator.
            File.WriteAllText(Path.Combine(_vaultRoot, ".vault-data.xml"),
                "<vault><variable name=\"Description\" /><variable name=\"Number\" /><serial name=\"DrawingNo\" /></vault>");
            // This is set in each constructor, since each test has its own root; the connection
            // test expects RootFolderPath to equal this folder.
            Environment.SetEnvironmentVariable("EPDM_VAULT_ROOT", _vaultRoot);
            SW.Common.Tests.LoadableTypes.Seed();
        }

        public void Dispose()
        {
            // The delete is recursive, so the export folder that
            // ImportReadsTheSectionsThatExportWrote writes under the root is removed too.
            Directory.Delete(_vaultRoot, true);
        }

        private EpdmConnectionManager Connect()
        {
            // Each call makes a new manager; the settings tests pass a fresh one to every Init, as
            // a new start of the program would.
            return new EpdmConnectionManager(_vaultName, 0, new UserInteractionProvider(true));
        }

        [Fact]
        public void ConnectionListsTheVaultItsVariablesAndGenerators()
        {
            // A manager made with a null name still lists the vaults, and only this test's vault
            // is expected in the list.
            Assert.Equal(new[] { _vaultName }, new EpdmConnectionManager(null, 0, null).GetVaultsList(false));
            EpdmConnectionManager connection = Connect();
            Assert.True(connection.Connected);
            Assert.Equal(_vaultRoot, connection.RootFolderPath);
            Assert.Equal(new[] { "Description", "Number" }, connection.GetVaultVariablesList());
            Assert.Equal(new[] { "DrawingNo" }, connection.GetVaultSerialsGeneratorsList());
        }

        [Fact]
        public void UnknownVaultIsNotConnected()
        {
            // An unknown name raises no exception here: Connected is false, and no vault instance
            // is returned.
            EpdmConnectionManager connection = new EpdmConnectionManager("NoSuchVault", 0, null);
            Assert.False(connection.Connected);
            Assert.Null(connection.GetPDMVaultInstance());
        }

        [Fact]
        public void AppliedSettingsComeBackOnTheNextStart()
        {
            // Start-up with no settings in the vault reads the defaults.
            SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(Connect()), true);
            SweConfigurationSection swe = SWPDMConfigManager.SweConfig(false);
            EpdmConfigurationSection epdm = SWPDMConfigManager.EpdmConfig(false);
            // Before anything is saved, the default library folder is Library.
            Assert.Equal("Library", epdm.Folders["LibraryFolder"].FolderPath);

            swe.Library.Libraries = "LibA";
            epdm.Folders["LibraryFolder"].FolderPath = @"Library\LibA";
            // With null as the provider, the sections are saved to the vault, which is where the
            // next Init on a fresh connection reads them from.
            SWPDMConfigManager.SaveSWPDMConfiguration(swe, epdm, null);

            SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(Connect()), true);
            Assert.Equal("LibA", SWPDMConfigManager.SweConfig(false).Library.Libraries);
            Assert.Equal(@"Library\LibA", SWPDMConfigManager.EpdmConfig(false).Folders["LibraryFolder"].FolderPath);
        }

        [Fact]
        public void LogSettingsStartAtTheDefaultsAndComeBackFromTheVault()
        {
            // The Log tab: a vault without log.config reads the embedded defaults.
            SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(Connect()), true);
            LogConfigurationSection log = SWPDMConfigManager.LogConfig(false);
            Assert.Equal(@"%TEMP%\SWE-SWPDM\Logs", log.DestinationDirectory);
            Assert.Equal(3, log.StoryDepth);
            Assert.Equal("All", log.Severity);

            log.DestinationDirectory = "Logs";
            log.StoryDepth = 7;
            log.Severity = "Warning";
            // Only the log section is saved; the Init that follows reads the three changed values
            // back from the vault instead of the embedded defaults.
            SWPDMConfigManager.SaveConfigurationSection(log);

            SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(Connect()), true);
            log = SWPDMConfigManager.LogConfig(false);
            Assert.Equal("Logs", log.DestinationDirectory);
            Assert.Equal(7, log.StoryDepth);
            Assert.Equal("Warning", log.Severity);
        }

        [Fact]
        public void ImportReadsTheSectionsThatExportWrote()
        {
            SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(Connect()), true);
            SweConfigurationSection swe = SWPDMConfigManager.SweConfig(false);
            swe.Library.Libraries = "LibA,LibB";
            string folder = Path.Combine(_vaultRoot, "export");
            // A file provider writes the sections into the export folder instead of the vault. The
            // epdm section goes out unchanged, so it still holds the default Library.
            SWPDMConfigManager.SaveSWPDMConfiguration(swe, SWPDMConfigManager.EpdmConfig(false), ConfigProviderFactory.GetFileConfigProvider(folder));

            BasicConfigProvider provider = ConfigProviderFactory.GetFileConfigProvider(folder);
            // Save and Load both use the name that GetConfigName builds from this base name; the
            // failing import below expects its message to contain swe-swpdm.config.
            string name = SWPDMConfigManager.GetConfigName("swe-swpdm");
            Assert.Equal("LibA,LibB", ((SweConfigurationSection)provider.LoadConfigSection(name, "swe")).Library.Libraries);
            Assert.Equal("Library", ((EpdmConfigurationSection)provider.LoadConfigSection(name, "epdm")).Folders["LibraryFolder"].FolderPath);
        }

        [Fact]
        public void ImportFromAFolderWithoutSettingsFails()
        {
            // The vault root holds .vault-data.xml but no settings file, so loading the swe
            // section throws an ArgumentException that names the file it looked for.
            BasicConfigProvider provider = ConfigProviderFactory.GetFileConfigProvider(_vaultRoot);
            ArgumentException error = Assert.Throws<ArgumentException>(() => provider.LoadConfigSection(SWPDMConfigManager.GetConfigName("swe-swpdm"), "swe"));
            Assert.Contains("swe-swpdm.config", error.Message);
        }
    }
}
