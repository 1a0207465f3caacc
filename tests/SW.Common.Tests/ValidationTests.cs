/*
 * Checks configuration validation against the epdm and dorvodor sections loaded from the SW.Common
 * resources. Each test first asserts that the unedited sections pass a validator, then changes one
 * setting in memory and asserts the exact error that the validator reports.
 */
using SW.Common.Configs;
using SW.Common.Configs.Sections;
using SW.Common.Helpers.Validate;
using Xunit;

namespace SW.Common.Tests
{
    public class ValidationTests
    {
        public ValidationTests()
        {
            // xUnit builds a new instance for each test, so Seed runs before every test.
            LoadableTypes.Seed();
        }

        static EpdmConfigurationSection Epdm()
        {
            return (EpdmConfigurationSection)ConfigProviderFactory.GetResourceConfigProvider("SW.Common").LoadConfigSection("swe-swpdm.config", "epdm");
        }

        static DorvodorConfigurationSection Dorvodor()
        {
            return (DorvodorConfigurationSection)ConfigProviderFactory.GetResourceConfigProvider("SW.Common").LoadConfigSection("dorvodor.config", "dorvodor");
        }

        [Fact]
        public void EmptyNameRuleOfAnExportedFileIsReported()
        {
            var epdm = Epdm();
            var dorvodor = Dorvodor();
            // The unedited configuration must pass, so any error below comes from the edit alone.
            Assert.Empty(ValidateHelper.ValidateMandatoryFieldsInFileStructure(epdm, dorvodor));

            epdm.Files["Project"].NameRule = "";
            epdm.Files["Drawing"].NameRule = "";

            // Both name rules are blanked, yet exactly one FileError is expected and it names
            // Project, so Drawing's empty rule is not reported.
            var error = Assert.IsType<FileError>(Assert.Single(ValidateHelper.ValidateMandatoryFieldsInFileStructure(epdm, dorvodor)));
            Assert.Equal("Project", error.Target.ModelId);
        }

        [Fact]
        public void FolderThatNeedsNoNameRuleMayLeaveItEmpty()
        {
            var epdm = Epdm();
            // The ?? "" makes a missing name rule count the same as an empty one.
            Assert.Equal("", epdm.Folders["LibraryFolder"].NameRule ?? "");

            Assert.Empty(ValidateHelper.ValidateFolders(epdm, Dorvodor()));
        }

        [Fact]
        public void MappingBackAFieldSentToTheVaultIsCyclic()
        {
            var epdm = Epdm();
            var dorvodor = Dorvodor();
            Assert.Empty(ValidateHelper.FindCyclicReferences(epdm, dorvodor));

            var folder = epdm.Folders["ProjectFolder"];
            // The folder now maps Description from the vault variable of the same name.
            folder.FromSwPdm.AddElement("Description", new FieldConfiguration { Name = "Description", Value = "{SWPDM.Variable:Description}" });

            // The cycle is reported once, as "Project.Description", and it is tied to the edited
            // folder object itself.
            var error = Assert.Single(ValidateHelper.FindCyclicReferences(epdm, dorvodor));
            Assert.Equal("Project.Description", error.Info);
            Assert.Same(folder, error.Folder);
        }
    }
}
