using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ProfinetIO.RecordDataEditor
{
    /// <summary>
    /// The errors of the PROFINET stack that UserParameterController and the scan's MenuController show
    /// (in a file of its own, so that the scan builds without the record data editor).
    /// </summary>
    internal partial class UserParameterController
    {
        internal static void DisplayCifxError(uint status)
        {
            string message = string.Empty;
            switch (status)
            {
                case (uint)CifxErrorCode.SLAVE_NOT_PROJECTED:
                    message = "Slave not projected !";
                    break;
                case (uint)CifxErrorCode.SLAVE_NOT_CYCLIC_READY:
                    message = "Service failed: Slave is not in cyclic data exchange !";
                    break;
                case (uint)CifxErrorCode.ACYCLIC_SERVICE_FAILED:
                    message = "The acyclic service failed.";
                    break;
                default:
                    // Unknown codes are shown as eight hex digits, so status 255 reads "Stack
                    // reported error 0x000000FF".
                    message = string.Format("Stack reported error 0x{0:X8}", status);
                    break;
            }
            SystemInstances.Engine.MessageService.Error(message);
        }
    }

    /// <summary>Status codes of the PROFINET IO controller stack (the 16#C00C.... range of its errors).</summary>
    internal enum CifxErrorCode : uint
    {
        SLAVE_NOT_PROJECTED = 0xC00C0012,
        SLAVE_NOT_CYCLIC_READY = 0xC00C0013,
        ACYCLIC_SERVICE_FAILED = 0xC00C0014
    }
}
