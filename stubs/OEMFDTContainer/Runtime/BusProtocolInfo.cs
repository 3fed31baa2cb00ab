// Part of the stand-in for the FDT container library OEMFDTContainer.Runtime: a protocol of a channel of a communication DTM.
namespace OEMFDTContainer.Runtime
{
    public class BusProtocolInfo
    {
        public BusProtocolInfo(string stProtocolId, string stHumanReadableName)
        {
            ProtocolID = stProtocolId;
            HumanReadableName = stHumanReadableName;
        }

        public string ProtocolID { get; private set; }

        public string HumanReadableName { get; private set; }
    }
}
