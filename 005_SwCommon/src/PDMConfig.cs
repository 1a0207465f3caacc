/*
 * Reads and writes an INI-style text file of [section] headers and name=value lines, kept as
 * PDMConfigSection objects keyed by section name. LoadFromFile must run before any other member is
 * used, because it creates the dictionary and the default PdmConfig section. The Set...Export
 * helpers write "1" or "0" flags into fixed sections through SetProperty. GetProperty can strip
 * surrounding quotes from a value. SaveToFile writes every section back in dictionary order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace SW.Common
{
    /// <summary>
    /// A named section and its properties; property keys are compared case-sensitively.
    /// </summary>
    public class PDMConfigSection
    {
        public string SectionName;
        public Dictionary<string, string> SectionProperties = new Dictionary<string, string>();

        public PDMConfigSection(string sectionName)
        {
            SectionName = sectionName;
         }
    }
        
    public class PDMConfig
    {
        public static string PDMCONFIG_SECTION  = "PdmConfig";
        public static string ARCHIVE_SECTION    = "PdmConfig\\Archive";
        public static string DWG_SECTION        = "PdmConfig\\Dwg";
        public static string D3_SECTION         = "PdmConfig\\3D";
        public static string PDF_SECTION        = "PdmConfig\\Pdf";
        public static string REPORT_SECTION     = "PdmConfig\\Report";
        public static string EPDM_BOM_SECTION   = "PdmConfig\\EPDM_BOM";

        /// <summary>
        /// All five export flags use the same key, DoExport, and are told apart only by the section
        /// they are written to.
        /// </summary>
        public static string EXPORT_TEWZIP      = "DoExport";
        public static string EXPORT_DWG         = "DoExport";
        public static string EXPORT_PDF         = "DoExport";
        public static string EXPORT_BOM         = "DoExport";
        public static string EXPORT_3D          = "DoExport";
        public static string EXPORT_PDF_PER_BOOK= "ExportOneFilePerBundle";
        public static string DRAWING_FORMAT     = "DwgDxfFormat";
        public static string DWG_DXF_VERSION    = "DwgVersion";

        public static string SUBDIR = "SubDir";

        /// <summary>
        /// Stays null until LoadFromFile runs, so every other member depends on that call.
        /// </summary>
        private Dictionary<string, PDMConfigSection> _configData;

        public Dictionary<string, PDMConfigSection> ConfigData { get => _configData; }

        public void LoadFromFile(string fileName)
        {
            _configData = new Dictionary<string, PDMConfigSection>();            

            // Lines that come before the first [header] are stored in this default section.
            PDMConfigSection section = new PDMConfigSection(PDMCONFIG_SECTION);
            _configData.Add(PDMCONFIG_SECTION, section);
            
            string[] lines = File.ReadAllLines(fileName);
            foreach (string line in lines)
            {
                // A comment must have # in the first column, because leading whitespace is not
                // trimmed.
                if (line.StartsWith("#"))
                    continue;
                if (line.StartsWith("["))
                {
                    // Drops the first and last characters, so [PdmConfig\Dwg] gives PdmConfig\Dwg.
                    // A header seen again reopens the section that already exists.
                    string sectionName = line.Substring(1, line.Length - 2);
                    if( !_configData.TryGetValue(sectionName, out section) )
                    {
                        section = new PDMConfigSection(sectionName);
                        _configData.Add(sectionName, section);
                    }
                }
                else if( line.Contains('='))
                {
                    // Only the text between the first and second '=' becomes the value, so a=b=c
                    // stores b. Keys and values keep any spaces around them.
                    string[] nameValuePair = line.Split('=');
                    SetProperty(section, nameValuePair[0], nameValuePair[1]);
                }
            }
        }

        public void SaveToFile(string fileName)
        {
            FileStream fileStream = null;
            if (!File.Exists(fileName))
            {
                fileStream = File.Create(fileName);
            }
            // StreamWriter(fileName) overwrites an existing file, so comments from the original
            // file, which Load skipped, are lost.
            StreamWriter writer = fileStream != null ? new StreamWriter(fileStream) : new StreamWriter(fileName);
            foreach(var section in _configData.Values.ToArray())
            {
                writer.WriteLine("[" + section.SectionName + "]");
                foreach(var kvp in section.SectionProperties)
                {
                    writer.WriteLine(kvp.Key + "=" + kvp.Value);
                }
            }
            writer.Close();
        }

        public string GetProperty(string sectionName, string propertyName, bool stripQuotes = false)
        {
            return GetProperty(_configData[sectionName], propertyName, stripQuotes);
        }

        public string GetProperty(PDMConfigSection section, string propertyName, bool stripQuotes = false)
        {
            // Throws KeyNotFoundException when the property is absent.
            string value = section.SectionProperties[propertyName];
            if (stripQuotes && value.StartsWith("\"") && value.EndsWith("\""))
            {
                // Example: the value "abc", quotes included, becomes abc.
                value = value.Substring(1, value.Length - 2);
            }
            return value;
        }

        public void SetProperty(string sectionName, string propertyName, string propertyValue, bool setQuotes = false)
        {
            // Throws KeyNotFoundException for a section that was never loaded or created;
            // SetProperty never adds sections.
            SetProperty(_configData[sectionName], propertyName, propertyValue, setQuotes);
        }

        public void SetPDFPerBookExport(bool exportPerBook)
        {
            SetProperty(PDF_SECTION, PDMConfig.EXPORT_PDF_PER_BOOK, exportPerBook ? "1" : "0");
        }

        public void SetReportsExport(bool export)
        {
            SetProperty(REPORT_SECTION, PDMConfig.EXPORT_BOM, export ? "1" : "0");
        }

        public void SetTewzipExport(bool export)
        {
            SetProperty(ARCHIVE_SECTION, PDMConfig.EXPORT_TEWZIP, export ? "1" : "0");
        }

        public void SetDrawingExport(bool export)
        {
            SetProperty(DWG_SECTION, PDMConfig.EXPORT_DWG, export ? "1" : "0");
        }

        public void SetPDFExport(bool export)
        {
            SetProperty(PDF_SECTION, PDMConfig.EXPORT_PDF, export ? "1" : "0");
        }

        public void Set3DExport(bool export)
        {
            SetProperty(D3_SECTION, PDMConfig.EXPORT_3D, export ? "1" : "0");
        }

        public void SetEPDMBOMExport(bool export)
        {
            // Writes the shared DoExport key under the EPDM_BOM section rather than under Report.
            SetProperty(EPDM_BOM_SECTION, PDMConfig.EXPORT_BOM, export ? "1" : "0");
        }

        public void SetDrawingsFormat(bool isDwgFormat)
        {
            // The stored value is inverted: DWG format is written as 0 and any other format as 1.
            SetProperty(DWG_SECTION, PDMConfig.DRAWING_FORMAT, isDwgFormat ? "0" : "1");
        }

        public void SetDWG_DXF_Version(string dwgVersion)
        {
            SetProperty(DWG_SECTION, PDMConfig.DWG_DXF_VERSION, dwgVersion);
        }

        public void SetProperty(PDMConfigSection section, string propertyName, string propertyValue, bool setQuotes = false)
        {
            if (setQuotes)
            {
                // Example: abc with setQuotes is stored as "abc" with quotes, which GetProperty
                // with stripQuotes turns back into abc.
                propertyValue = "\"" + propertyValue + "\"";
            }
            section.SectionProperties[propertyName] = propertyValue;
        }
    }
}
