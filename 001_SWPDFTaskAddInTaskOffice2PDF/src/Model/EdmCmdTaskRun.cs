/*
 * Maps raw task-command arguments to named properties: the two object IDs become the file and
 * parent folder IDs, the two strings become the path and configuration name, and the long value is
 * cast to EdmObjectType.
 */
using EPDM.Interop.epdm;

namespace SWPDFTaskAddIn.Task.Office2PDF.Model
{
    class EdmCmdTaskRun
    {
        internal EdmCmdTaskRun() { }
        public EdmCmdTaskRun(int mlObjectID1, int mlObjectID2, string mbsStrData1, string mbsStrData2, int mlLongData1)
        {
            this.FileID = mlObjectID1;
            this.ParentFolderID = mlObjectID2;
            this.FilePath = mbsStrData1;
            this.ConfigurationName = mbsStrData2;
            this.ObjectType = (EdmObjectType)mlLongData1;
        }
        public string ConfigurationName { get; set; }
        public int FileID { get; set; }
        public string FilePath { get; set; }
        public EdmObjectType ObjectType { get; set; }
        public int ParentFolderID { get; set; }
    }
}
