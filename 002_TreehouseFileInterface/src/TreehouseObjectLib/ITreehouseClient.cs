/*
 * Declares client hooks for showing an import wait display for a file and enabling Excel export.
 */
using TreehouseModel;

namespace TreehouseObjectLib
{
    public interface ITreehouseClient
    {
        void ShowImportingWaitDisplay(string file);
        void EnableExcelExportButton(bool enable);
    }
}
