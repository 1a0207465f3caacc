/*
 * Binds the swe section: BOM definitions keyed by ModelId, BOM export options, project export
 * options, general switches, library filters and optional database settings. The nested element
 * types are attribute-bound properties only. The BOM collection's indexer returns entries typed as
 * SweBomConfiguration.
 */
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;
using SW.Common.Configs.Sections;
using SW.Common.Interfaces;

namespace SW.Common.Configs.Sections
{
    [ConfigurationSection("swe")]
    public class SweConfigurationSection : BasicConfigSection
    {
        /// <summary>
        /// Boms and Project are required; the other four elements are optional.
        /// </summary>
        [Configuration("Boms", IsRequired = true)]
        public SweBomsConfiguration Boms { get; set; }

        /// <summary>
        /// BomExport, General and Library carry IsNullable = false; Database, which is also
        /// optional, does not.
        /// </summary>
        [Configuration("BomExport", IsRequired = false, IsNullable = false)]
        public SweBomExportConfiguration BomExport { get; set; }

        [Configuration("Project", IsRequired = true)]
        public SweProjectConfiguration Project { get; set; }

        [Configuration("General", IsRequired = false, IsNullable = false)]
        public SweGeneralConfiguration General { get; set; }

        [Configuration("Library", IsRequired = false, IsNullable = false)]
        public SweLibraryConfiguration Library { get; set; }

        [Configuration("Database", IsRequired = false)]
        public SweDatabaseConfiguration Database { get; set; }
    }

    /// <summary>
    /// General switches, each with a declared default of false.
    /// </summary>
    public class SweGeneralConfiguration : BasicConfigElement
    {
        [Configuration("UseDefaultRootFolder", IsRequired = false, DefaultValue = false)]
        public bool UseDefaultRootFolder { get; set; }

        [Configuration("RemoveProjectAfterCheckin", IsRequired = false, DefaultValue = false)]
        public bool RemoveProjectAfterCheckin { get; set; }

        [Configuration("AllowBlankNames", IsRequired = false, DefaultValue = false)]
        public bool AllowBlankNames { get; set; }
    }

    /// <summary>
    /// BOM export options. Parts, cables and harnesses are included by default,
    /// RespectExcludeFromBOM is off, and BomKind defaults to ByLocation.
    /// </summary>
    public class SweBomExportConfiguration : BasicConfigElement
    {
        [Configuration("IncludeParts", IsRequired = false, DefaultValue = true)]
        public bool IncludeParts { get; set; }

        [Configuration("IncludeCables", IsRequired = false, DefaultValue = true)]
        public bool IncludeCables { get; set; }

        [Configuration("IncludeHarnesses", IsRequired = false, DefaultValue = true)]
        public bool IncludeHarnesses { get; set; }

        [Configuration("RespectExcludeFromBOM", IsRequired = false, DefaultValue = false)]
        public bool RespectExcludeFromBOM { get; set; }

        [Configuration("BomKind", IsRequired = false, DefaultValue = "ByLocation")]
        public string BomKind { get; set; }
    }

    /// <summary>
    /// Database connection values, all optional and without declared defaults.
    /// </summary>
    public class SweDatabaseConfiguration : BasicConfigElement
    {
        [Configuration("HostName", IsRequired = false)]
        public string HostName { get; set; }

        [Configuration("UserID", IsRequired = false)]
        public string UserID { get; set; }

        [Configuration("Password", IsRequired = false)]
        public string Password { get; set; }
    }

    /// <summary>
    /// BOM definitions keyed by ModelId; each entry read becomes a SweBomConfiguration.
    /// </summary>
    [ConfigCollection("Bom", ElementsTypeName = "SweBomConfiguration")]
    public class SweBomsConfiguration : BasicConfigCollection
    {
        public override BasicConfigElement CreateNewElement()
        {
            return new SweBomConfiguration();
        }

        /// <summary>
        /// Typed lookup by ModelId. The cast holds for entries made by CreateNewElement.
        /// </summary>
        public new SweBomConfiguration this[string modelId]
        {
            get { return (SweBomConfiguration)this.GetElement(modelId); }
        }
    }

    /// <summary>
    /// One BOM definition per ModelId, with a required BomReport. It shares IBomConfiguration with
    /// EpdmBomConfiguration, and apart from BomType its strings have no declared defaults.
    /// </summary>
    public class SweBomConfiguration : BasicConfigElement, IBomConfiguration
    {
        [Configuration("ModelId", IsRequired = true, IsPrimaryKey = true)]
        public string ModelId { get; set; }

        [Configuration("BomReport", IsRequired = true)]
        public string BomReport { get; set; }

        [Configuration("Function")]
        public string Function { get; set; }

        /// <summary>
        /// The BomType property is bound to the BomSource attribute, not one named BomType, and
        /// defaults to Design.
        /// </summary>
        [Configuration("BomSource", IsRequired = false, DefaultValue = "Design")]
        public string BomType { get; set; }

        [Configuration("Location")]
        public string Location { get; set; }

        [Configuration("Quantity")]
        public string Quantity { get; set; }

        [Configuration("Tag")]
        public string Tag { get; set; }

        [Configuration("PartID")]
        public string PartID { get; set; }

        [Configuration("ChildModelConfig")]
        public string ChildModelConfig { get; set; }
    }

    /// <summary>
    /// Library filters and the library list are held as text; Batch defaults to true.
    /// </summary>
    public class SweLibraryConfiguration : BasicConfigElement
    {
        [Configuration("PartFilter")]
        public string PartFilter { get; set; }

        [Configuration("CableFilter")]
        public string CableFilter { get; set; }

        [Configuration("Libraries")]
        public string Libraries { get; set; }

        [Configuration("Batch", IsRequired = false, DefaultValue = true)]
        public bool Batch { get; set; }
    }

    /// <summary>
    /// Project export options. PDFExportPerBook and PDFUseSWESettings are off by default, DWGFormat
    /// is on, and DWGDXFVersion is a string with a declared default.
    /// </summary>
    public class SweProjectConfiguration : BasicConfigElement
    {
        [Configuration("PDFExportPerBook", IsRequired = false, DefaultValue = false)]
        public bool PDFExportPerBook { get; set; }

        [Configuration("PDFUseSWESettings", IsRequired = false, DefaultValue = false)]
        public bool PDFUseSWESettings { get; set; }

        [Configuration("DWGFormat", IsRequired = false, DefaultValue = true)]
        public bool DWGFormat { get; set; }

        [Configuration("DWGDXFVersion", IsRequired = false, DefaultValue = "2000")]
        public string DWGDXFVersion { get; set; }
    }
}
