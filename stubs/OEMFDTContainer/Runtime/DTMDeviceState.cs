// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the states of a device that a DTM gives
// images for, under the names of its versions.
namespace OEMFDTContainer.Runtime
{
    public enum DTMDeviceState
    {
        DTMDeviceOperational = 0,
        DTMDeviceFault = 1,

        // Further spellings used by the callers.
        OPER = DTMDeviceOperational
    }
}
