// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: how the DTM catalogue is read.
namespace OEMFDTContainer.Runtime
{
    public enum DataAccessModeEnum
    {
        /// <summary>The catalogue as it is now (no new scan of the installed DTMs).</summary>
        CurrentState = 0
    }
}
