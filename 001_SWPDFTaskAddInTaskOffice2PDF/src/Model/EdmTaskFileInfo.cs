/*
 * Holds the state of one file in a conversion task: the source path and IDs, primary and secondary
 * output paths and IDs, temporary output paths, version, and result. Folder and name properties
 * are not stored; they are recomputed from the full paths on each read. GetFileType classifies the
 * source by extension. The class is serializable, and TaskDetailsPage reads a list of these back
 * from XML stored on the task instance.
 */
using System.IO;
using System.Linq;

namespace SWPDFTaskAddIn.Task.Office2PDF.Model
{
    [System.Serializable]
    public class EdmTaskFileInfo
    {
        /// <summary>
        /// Entries are lowercase with a leading dot, to match Path.GetExtension after ToLower.
        /// </summary>
        internal static string[] wordExtensions = { ".doc", ".docx", ".docm", ".rtf" };
        internal static string[] excelExtensions = { ".xls", ".xlsx", ".xlsm", ".csv" };
        internal static string[] ppExtensions = { ".ppt", ".pptx", ".pptm" };
        internal static string[] DwgDxfExtensions = { ".dwg", ".dxf" };
        internal static string[] excludeExtensions = { ".log" };
        public enum FileType
        {
            Word,
            Excel,
            PowerPoint,
            Unknown
        }
        public EdmTaskFileInfo()
        {
        }
        /// <summary>
        /// Classifies by lowercased extension. For example, "Report.XLSX" becomes ".xlsx" and gives
        /// Excel, ".csv" also gives Excel, and a name with no extension or a ".pdf" gives Unknown.
        /// </summary>
        public FileType GetFileType()
        {
            string ext = "";
            // SourceFileName is derived from SourceFilePath, so an unset path logs a warning and
            // returns Unknown instead of reaching Path.GetExtension.
            if (string.IsNullOrEmpty(this.SourceFileName))
            {
                Util.Logger.LogMsg("Source FileName has not been set yet!", Util.Logger.LogLevel.Warning);
                return FileType.Unknown;
            }
            ext = Path.GetExtension(this.SourceFileName).ToLower();
            if (wordExtensions.Contains(ext))
            {
                return FileType.Word;
            }
            else
                if (excelExtensions.Contains(ext))
            {
                return FileType.Excel;
            }
            else
                if (ppExtensions.Contains(ext))
            {
                return FileType.PowerPoint;
            }
            else
            {
                return FileType.Unknown;
            }
        }
        public string SourceFilePath { get; set; }
        /// <summary>
        /// Recomputed on every read. If SourceFilePath is null, Path.GetDirectoryName returns null.
        /// </summary>
        public string SourceFolderPath
        {
            get
            {
                return Path.GetDirectoryName(this.SourceFilePath);
            }
        }
        public int SourceParentFolderID { get; set; }
        public string SourceFileName
        {
            get
            {
                return Path.GetFileName(this.SourceFilePath);
            }
        }
        public int SourceFileID { get; set; }
        
        public string OutputFilePath { get; set; }

        public string OutputFolderPath
        {
            get
            {
                return Path.GetDirectoryName(this.OutputFilePath);
            }
        }
        public int OutputFolderID { get; set; }
        public string OutputFilename
        {
            get
            {
                return Path.GetFileName(this.OutputFilePath);
            }
        }
        public int OutputFileID { get; set; }
        
        /// <summary>
        /// A second output alongside the primary one, with its own folder and file IDs.
        /// </summary>
        public string SecOutputFilePath { get; set; }

        public string SecOutputFolderPath
        {
            get
            {
                return Path.GetDirectoryName(this.SecOutputFilePath);
            }
        }
        public int SecOutputFolderID { get; set; }
        public string SecOutputFilename
        {
            get
            {
                return Path.GetFileName(this.SecOutputFilePath);
            }
        }
        public int SecOutputFileID { get; set; } //second output file ID      
        /// <summary>
        /// The temporary paths are kept separately from the final output paths.
        /// </summary>
        public string TempOutputFilePath { get; set; }
        public string TempSecOutputFilePath { get; set; }
        public string FileVersion { get; set; }
        /// <summary>
        /// Together with errorMsg, this records the outcome of processing this file.
        /// </summary>
        public bool success { get; set; }
        public string errorMsg { get; set; }
    }
}
