namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// The FDT options: the advanced options that FdtAdvancedOptionControl edits (what the frame does with DTMs around
    /// login and logout, its log, and how many DTM instances it keeps).
    /// </summary>
    public class FdtOptionControl
    {
        public class AdvancedOptions
        {
            public bool CreateTemporaryDevdescFiles;
            public bool DownloadDtmsBeforeLogin;
            public bool EnableDtmErrorPopups;
            public bool FdtUserManagement;
            public bool SetDtmsOfflineAfterLogout;
            public bool VerboseMode;
            public bool RestrictDtmInstanceCount;
            public bool UnlockWhenEditorIsClosed;
            public int MaxNumberOfDtms = 10;
            public int MinMemory = 100;
        }
    }
}
