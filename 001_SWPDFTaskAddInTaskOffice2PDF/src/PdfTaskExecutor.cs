/*
 * Copies task logs into the vault and fetches a task's source file, with its reference tree,
 * through the vault's batch-get utility.
 */
using EPDM.Interop.epdm;
using SWPDFTaskAddIn.Task.Office2PDF.Model;
using SWPDFTaskAddIn.Task.Office2PDF.Util;
using System.Collections.Generic;

namespace SWPDFTaskAddIn.Task.Office2PDF
{
    internal partial class PdfTaskExecutor
    {
        private void HandleLog(List<EdmTaskFileInfo> files)
        {
            Logger.LogMsg("Import logs to vault", Logger.LogLevel.Info);

            // A missing or empty Office2PDF_ErrorLogPath variable skips the upload and only logs
            // an error; otherwise the instance GUID is passed along with the files.
            string logPath = instance.GetValEx("Office2PDF_ErrorLogPath")?.ToString();
            if (!string.IsNullOrEmpty(logPath))
            {
                SaveLogsToVault(logPath, files, instance.InstanceGUID.ToString());
            }
            else
            {
                Logger.LogMsg("Vault Log path has not been defined!", Logger.LogLevel.Error);
            }
        }

        private void GetSourceReferences(EdmTaskFileInfo info, bool UseReferencedVersion)
        {
            var batch = (IEdmBatchGet)vault_.CreateUtility(EdmUtility.EdmUtil_BatchGet);

            EdmSelItem[] selection = new EdmSelItem[]
            {
                new EdmSelItem
                {
                    mlDocID = info.SourceFileID,
                    mlProjID = info.SourceParentFolderID
                }
            };
            // The selection holds one entry, the source file in its parent folder.
            batch.AddSelection((EdmVault5)vault_, ref selection);

            // The flag is 1 when UseReferencedVersion is true and 0 otherwise; CreateTree builds
            // the tree from the selection before GetFiles retrieves it.
            int ulGetFlags = UseReferencedVersion ? 1 : 0;
            batch.CreateTree(0, ulGetFlags);
            batch.GetFiles(0, null);
        }
    }
}
