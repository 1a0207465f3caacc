using System;
using System.Linq;
using System.Reflection;
using SW.Common.Bom;
using SW.Common.Configs;
using SW.Common.Helpers.Validate;

namespace SwCommonExample
{
    /// <summary>
    /// Loads swe-swpdm.config and dorvodor.config from a folder through SW.Common, prints what the
    /// validation run on save finds, and diffs two BOM CSV reports with the "Parts" BOM settings.
    /// Usage: SwCommonExample.exe config-folder old-bom.csv new-bom.csv
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: SwCommonExample.exe config-folder old-bom.csv new-bom.csv");
                return 2;
            }
            SeedLoadableTypes();
            SWPDMConfigManager.Init(ConfigProviderFactory.GetFileConfigProvider(args[0]), true);
            var epdm = SWPDMConfigManager.EpdmConfig();
            var swe = SWPDMConfigManager.SweConfig();
            var dorvodor = SWPDMConfigManager.DorvodorConfig();

            Console.WriteLine("Validation:");
            foreach (var result in ValidateHelper.ValidateMandatoryFieldsInFileStructure(epdm, dorvodor))
            {
                string model = (result as FileError)?.Target.ModelId ?? (result as FolderError)?.Target.ModelId;
                Console.WriteLine($"  {(result is FileError ? "File" : "Folder")} {model}: {result.Info}");
            }
            foreach (var error in ValidateHelper.FindCyclicReferences(epdm, dorvodor))
            {
                string model = error.Kind == FieldErrorKind.FileField ? "File " + error.File.ModelId : "Folder " + error.Folder.ModelId;
                Console.WriteLine($"  {model}: cyclic mapping of {error.Info}");
            }

            var bomConfig = swe.Boms["Parts"];
            var original = new EdaBom(bomConfig);
            var modified = new EdaBom(bomConfig);
            original.LoadFromReportFile(args[1]);
            modified.LoadFromReportFile(args[2]);
            Console.WriteLine("BOM diff:");
            foreach (BomLineDiff diff in new BomDiffBase(original, modified).DiffList.Where(d => d.Changed))
            {
                var line = diff.ModifiedLine ?? diff.OriginalLine;
                string change = diff.Added ? "added  " : diff.Removed ? "removed" : "changed";
                Console.WriteLine($"  {change} {line.FileRefID} tag {line.Tag}: quantity {diff.OriginalLine?.Quantity ?? 0} -> {diff.ModifiedLine?.Quantity ?? 0}");
            }
            return 0;
        }

        /// <summary>
        /// Mono has no WPF, so reading every type of SW.Common fails on its windows. The config
        /// loaders look section classes up in ConfigReflectionHelper's type cache: it is filled
        /// here with the types that load.
        /// </summary>
        static void SeedLoadableTypes()
        {
            var cache = typeof(ConfigReflectionHelper).GetField("_allClasses", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                cache.SetValue(null, typeof(ConfigReflectionHelper).Assembly.GetTypes());
            }
            catch (ReflectionTypeLoadException ex)
            {
                cache.SetValue(null, ex.Types.Where(t => t != null).ToArray());
            }
        }
    }
}
