namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// Identifies a dongle that the licence runtime reported as connected.
    /// </summary>
    public class CodeMeterDongleInfo
    {
        public CodeMeterDongleInfo(ushort nMask, uint nSerialNumber, bool bNetwork)
        {
            Mask = nMask;
            SerialNumber = nSerialNumber;
            IsNetworkDongle = bNetwork;
        }

        public ushort Mask { get; private set; }
        public uint SerialNumber { get; private set; }
        public bool IsNetworkDongle { get; private set; }

        /// <summary>
        /// "mask-serial", e.g. "3-1234567"; also the name of the dongle's request files.
        /// </summary>
        public string DisplayName
        {
            get { return string.Format("{0}-{1}", Mask, SerialNumber); }
        }

        /// <summary>
        /// Identifies the dongle across starts.
        /// </summary>
        public string ID
        {
            get { return DisplayName; }
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
