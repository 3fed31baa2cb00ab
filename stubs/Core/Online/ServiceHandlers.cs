// Part of the stand-in for the platform: the PLC shell of a device and its runtime notifications.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    public interface IPLCShellServiceHandler {
        IAsyncResult BeginExecuteShellCommand(AsyncCallback callback, Object state, String stCommand);

        void CancelCommand(IAsyncResult result);

        String EndExecuteShellCommand(IAsyncResult result);
    }

    /// <summary>Shows the notifications that the runtime of a device sends (by their severity).</summary>
    public interface IRuntimeNotificationHandler
    {
        void Information(string sDialogText, string sCmpName, uint uiCmpId, int iClassID, int iErrorID, int iInfoID, string sInfoText);

        void Warning(string sDialogText, string sCmpName, uint uiCmpId, int iClassID, int iErrorID, int iInfoID, string sInfoText);

        void Error(string sDialogText, string sCmpName, uint uiCmpId, int iClassID, int iErrorID, int iInfoID, string sInfoText);

        void Exception(string sDialogText, string sCmpName, uint uiCmpId, int iClassID, int iErrorID, int iInfoID, string sInfoText);
    }
}
