// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the kinds of an entry of the FDT log,
// under the names of its versions.
namespace OEMFDTContainer.Runtime
{
    public enum LogEventTypeEnum
    {
        Normal = 0,
        Info = 1,
        Warning = 2,
        Error = 3,

        // Further spellings used by the callers.
        LogError = Error,
        ERROR = Error
    }
}
