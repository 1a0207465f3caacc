/*
 * Passes a task script through the Word, PowerPoint and Excel parsers in turn, giving each the
 * file type from the task file info and returning the final script.
 */
using EPDM.Interop.epdm;
using System.Diagnostics.Eventing.Reader;
using SWPDFTaskAddIn.Task.Office2PDF.Model;

namespace SWPDFTaskAddIn.Task.Office2PDF
{
    partial class PdfTaskExecutor
    {
        #region ParseMSOfficeScript
        /// <summary>
        /// Office파일 사전 PDF변환 작업 (확장자에 따른 라이브러리 참조하여 2차 변환경로 적용)
        /// </summary>
        private string ParseMSOfficeScript(IEdmTaskInstance instance, string script, EdmTaskFileInfo info)
        {
            // Each call receives the script returned by the previous call, so later parsers see
            // earlier changes.
            script = ParseWord(info.GetFileType(), instance, script);
            script = ParsePPT(info.GetFileType(), instance, script);
            script = ParseExcel(info.GetFileType(), instance, script);

            return script;

        }
        #endregion

    }
}
