/*
 * Checks that SWPDMConfigManager reads its sections from a folder of config files through the file
 * provider. It falls back to the embedded resource defaults only when Init gets true as its second
 * argument. It also writes edited sections back so that a later Init reads them again. The manager
 * is static, so each Init replaces what the previous test loaded. That is why the assembly
 * attribute stops test collections from running in parallel.
 */
using SW.Common.Configs;
using SW.Common.Configs.Sections;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SW.Common.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the reflection type cache is seeded
        /// before each test and before its first Init.
        /// </summary>
        public ConfigTests()
        {
            LoadableTypes.Seed();
        }

        [Fact]
        public void EmptyConfigFallsBackToEmbeddedDefaultsOnlyWhenAsked()
        {
            using (var dir = new TempFolder())
            {
                // Both files exist but are empty, so the plain Init below has no epdm section to
                // offer and EpdmConfig returns null.
                dir.File("swe-swpdm.config", "");
                dir.File("dorvodor.config", "");
                SWPDMConfigManager.Init(ConfigProviderFactory.GetFileConfigProvider(dir.Path));
                Assert.Null(SWPDMConfigManager.EpdmConfig());

                // With true as the second argument the empty files give way to the embedded
                // defaults; no file in the folder holds any of the values asserted next.
                SWPDMConfigManager.Init(ConfigProviderFactory.GetFileConfigProvider(dir.Path), true);
                Assert.Equal("Library", SWPDMConfigManager.EpdmConfig().Folders["LibraryFolder"].FolderPath);
                Assert.Equal("SWPDM_Parts", SWPDMConfigManager.SweConfig().Boms["Parts"].BomReport);
                Assert.NotNull(SWPDMConfigManager.SweConfig().Boms["Cables"]);
                Assert.Equal("SWPDM", SWPDMConfigManager.DorvodorConfig().Files["Project"].ToSwPdm.TargetContext);
            }
        }

        [Fact]
        public void SectionsLoadFromFileAndSaveBack()
        {
            using (var dir = new TempFolder())
            {
                // The embedded swe-swpdm.config holds both the epdm and swe sections used here, so
                // copying it gives the folder every default value.
                string defaults = ConfigProviderFactory.GetResourceConfigProvider("SW.Common").LoadConfigAsString("swe-swpdm.config");
                dir.File("swe-swpdm.config", defaults);
                SWPDMConfigManager.Init(ConfigProviderFactory.GetFileConfigProvider(dir.Path));
                EpdmConfigurationSection epdm = SWPDMConfigManager.EpdmConfig();
                SweConfigurationSection swe = SWPDMConfigManager.SweConfig();
                epdm.Folders["LibraryFolder"].FolderPath = "Parts library";
                swe.Boms["Parts"].Tag = "Mark";

                // The second Init builds a new provider on the same folder, so the asserts only
                // pass if the edits were written to disk.
                SWPDMConfigManager.SaveSWPDMConfiguration(swe, epdm);

                SWPDMConfigManager.Init(ConfigProviderFactory.GetFileConfigProvider(dir.Path));
                Assert.Equal("Parts library", SWPDMConfigManager.EpdmConfig().Folders["LibraryFolder"].FolderPath);
                // Values that were not edited, like this variable and the BOM export kind, must
                // come back unchanged after the save.
                Assert.Equal("{Project.Description}", SWPDMConfigManager.EpdmConfig().Files["Project"].ToSwPdm["Variable:Description"].Value);
                Assert.Equal("Mark", SWPDMConfigManager.SweConfig().Boms["Parts"].Tag);
                Assert.Equal("ByLocation", SWPDMConfigManager.SweConfig().BomExport.BomKind);
            }
        }
    }
}
