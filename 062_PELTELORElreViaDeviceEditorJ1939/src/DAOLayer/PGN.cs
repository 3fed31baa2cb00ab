namespace PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer
{
    /// <summary>
    /// A parameter group number and its fields: reserved bit (17), data page (16), PDU format
    /// (bits 8 to 15) and PDU specific (bits 0 to 7). PGN 0x1FEF1 has reserved 0, data page 1,
    /// PDU format 0xFE and PDU specific 0xF1.
    /// </summary>
    public class PGN
    {
        public uint uiPGN;

        public byte PDUSpecific
        {
            get { return (byte)(uiPGN & 0xFF); }
            set { uiPGN = (uiPGN & ~0xFFu) | value; }
        }

        public byte PDUFormat
        {
            get { return (byte)((uiPGN >> 8) & 0xFF); }
            set { uiPGN = (uiPGN & ~0xFF00u) | ((uint)value << 8); }
        }

        public byte Datapage
        {
            get { return (byte)((uiPGN >> 16) & 0x1); }
            set { uiPGN = (uiPGN & ~0x10000u) | ((uint)(value & 0x1) << 16); }
        }

        public byte Reserved
        {
            get { return (byte)((uiPGN >> 17) & 0x1); }
            set { uiPGN = (uiPGN & ~0x20000u) | ((uint)(value & 0x1) << 17); }
        }
    }

    /// <summary>
    /// The data type of a signal's raw value, as the database's Signal.DataType gives it.
    /// </summary>
    public enum J1939Datatype : byte
    {
        UNSIGNED = 0,
        SIGNED = 1,
        FLOAT = 2,
        DOUBLE = 3
    }

    /// <summary>
    /// When a transmitted parameter group is sent (stored as a byte in its transmission parameter).
    /// </summary>
    public enum TransmissionMode : byte
    {
        CHANGE_OF_STATE = 0,
        APPLICATION_TRIGGERED = 1,
        CYCLIC = 2,
        ON_REQUEST = 3
    }
}
