using EPDM.Interop.epdm;

namespace SWPDFTaskAddIn.Task.Office2PDF.Util.Callback
{
    /// <summary>
    /// The callbacks of the run's batch add, get and unlock. A task runs without a user, so each
    /// logs what the vault tells and answers so that the rest of the batch goes on.
    /// </summary>
    public class EdmCallback6Impl : IEdmCallback6
    {
        public EdmMBoxResult MsgBox(int lParentWnd, int lMsgID, string bsMsg, EdmMBoxType eType)
        {
            Logger.LogMsg("Add: " + bsMsg, Logger.LogLevel.Error);
            return EdmMBoxResult.EdmMbr_OK;
        }

        public bool SetProgress(EdmProgressType eType, int lPos, int lMax, string bsText)
        {
            Logger.LogMsg(string.Format("Add {0}/{1}: {2}", lPos + 1, lMax, bsText), Logger.LogLevel.Info);
            return true;
        }
    }

    /// <summary>Replaces a checked-out local copy too: the task converts the vault's current version.</summary>
    public class EdmGetCallbackImpl : IEdmGetOpCallback
    {
        public EdmMBoxResult ConfirmGet(EdmGetConfirmReason eReason, int lFileID, string bsPath)
        {
            Logger.LogMsg(string.Format("Get replaces the local copy ({0}): {1}", eReason, bsPath), Logger.LogLevel.Warning);
            return EdmMBoxResult.EdmMbr_Yes;
        }

        public void MsgBox(EdmGetOpMsg eMsg, int lFileID, string bsMsg)
        {
            Logger.LogMsg(string.Format("Get ({0}): {1}", eMsg, bsMsg), Logger.LogLevel.Error);
        }

        public bool Progress(int lPos, int lMax, string bsPath)
        {
            Logger.LogMsg(string.Format("Get {0}/{1}: {2}", lPos + 1, lMax, bsPath), Logger.LogLevel.Info);
            return true;
        }
    }

    /// <summary>Skips a file that cannot be checked in, so that the others are.</summary>
    public class EdmUnlockCallbackImpl : IEdmUnlockOpCallback
    {
        public EdmUnlockOpReply MsgBox(EdmUnlockOpMsg eMsg, ref EdmUnlockErrInfo poErrInfo, string bsMsg)
        {
            Logger.LogMsg(string.Format("Check-in of file {0} ({1}): {2}", poErrInfo.mlDocID, eMsg, bsMsg), Logger.LogLevel.Error);
            return EdmUnlockOpReply.Euor_SkipFile;
        }

        public bool Progress(EdmUnlockEvent eEvent, int lPos, int lMax, string bsPath)
        {
            Logger.LogMsg(string.Format("Check-in {0} {1}/{2} {3}", eEvent, lPos, lMax, bsPath), Logger.LogLevel.Info);
            return true;
        }
    }
}
