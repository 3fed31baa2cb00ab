// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: the kind of device a DTM stands for.
namespace OEMFDTContainer.Runtime
{
    public enum DTMType
    {
        device = 0,
        communication = 1,
        gateway = 2,
        module = 3,
        block = 4,
        portadapter = 5,

        // Further spellings used by the callers.
        Device = device,
        Communication = communication,
        Gateway = gateway,
        /// <summary>A DTM of a hardware device that communicates itself (its protocols as parent connectors).</summary>
        Hardware = communication
    }
}
