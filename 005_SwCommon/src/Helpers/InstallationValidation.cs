/*
 * Checks that the four BOM report templates exist in a given directory and returns the names of
 * those that don't. With renaming on, a template whose name differs only in letter case is moved
 * to the exact expected name. A directory lookup supplies the name as it is stored on disk.
 */
using SW.Common.Logger;
using System.Collections.Generic;
using System.IO;

namespace SW.Common.Helpers
{
    public class InstallationValidation
    {
        private static Interfaces.ILog logger = LogManager.GetLogger("Helpers");

        public static readonly string[] BOM_REPORT_TEMPLATES = { "SWPDM_Parts_Imperial.xml" ,
                                                                "SWPDM_Cables_Imperial.xml",
                                                                "SWPDM_Parts_Metric.xml",
                                                                "SWPDM_Cables_Metric.xml" };


        /// <summary>
        /// Returns the first file that the directory listing matches for this name, with its casing
        /// as stored, or null when nothing matches. On Windows the name pattern matches without
        /// regard to case.
        /// </summary>
        private static string GetCaseSensitiveFileName(string fileName)
        {
            string returnFileName = null;
            DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetDirectoryName(fileName));
            FileInfo[] fileInfo = directoryInfo.GetFiles(Path.GetFileName(fileName));
            if (fileInfo.Length != 0)
            {
                returnFileName = fileInfo[0].FullName;
            }
            return returnFileName;
        }
        public  static List<string> GetMissingBOMTemplates(string templatesDirectory, bool renameToCorrectCase = true )
        {
            logger.Debug("Verifying BOM template files are in place");
            var missingBOMTemplates = new List<string>();
            foreach (var filename in BOM_REPORT_TEMPLATES)
            {
                var fullFileName = Path.Combine(templatesDirectory, filename);

                // File.Exists follows the file system's case rules, so a lower-case copy of a
                // template name counts as present and reaches the case check.
                if (File.Exists(fullFileName))
                {
                    if (renameToCorrectCase)
                    {
                        var actualFileName = GetCaseSensitiveFileName(fullFileName);
                        if (!Path.GetFileName(actualFileName).Equals(filename))
                        {
                            logger.Debug($"BOM template file {actualFileName} name is in inapropriate case. Renaming");
                            File.Move(actualFileName, fullFileName);
                        }
                    }
                    logger.Debug($"BOM template {fullFileName} is in place");
                }
                else
                    {
                        logger.Debug($"BOM template { fullFileName} is missing");
                        // Only bare template names are collected, in the array's order; an empty
                        // list means all four templates are present.
                        missingBOMTemplates.Add(filename);
                    }
            }
            return missingBOMTemplates;
             
        }
    }
}
