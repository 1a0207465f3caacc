/*
 * Keys for stored settings: vault and folder locations, host and login values, catalog database
 * names, and the BOM report template folder.
 */
namespace SW.Common.Enums
{
    /// <summary>
    /// Codes of stored settings
    /// </summary>
    public enum DorvodorSettingCode
    {

        Vault,
        ProjectsExportDirectory,
        ProjectsTemplatesDirectory,
        ArchiveSubfolder,
        DrawingSubfolder,
        PDFSubfolder,
        BomSubfolder,

        HostName,
        Password,
        UserID,

        CatalogDbName,
        CableCatalogDbName,
        ClassificationDbName,

        BOMReportsTemplatesDirectory
    }
}
