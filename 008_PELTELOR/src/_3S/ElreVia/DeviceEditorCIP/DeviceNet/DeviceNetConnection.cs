/*
 * Holds the settings of one DeviceNet I/O connection: its packet interval, connection type, the
 * types its I/O entries allow, the watchdog action, the COS/cyclic acknowledgement flag, and the
 * input and output entries it carries. ParseConnectionLine fills the allowed types and the two
 * entries from a split text line, looking the entries up by key in an IOInfoSection. ConfigType
 * packs the type and the acknowledgement flag into one byte and unpacks it again. Clone
 * deep-copies another connection, and ToString gives the display name used by the selection tree.
 */
using System;

namespace PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet
{
	public class DeviceNetConnection
	{
        /// <summary>
        /// A struct, so the assignment in Clone copies its values. Because CoSCyclicSettings is a
        /// field rather than a property, the ConfigType setter can change its members in place.
        /// </summary>
        public struct COSCyclicSettings
        {
            public bool bAcknowledgedConnection;
            public ushort usTimeout;
            public ushort usInhibitTime;
        }

        /// <summary>
        /// Each value is a single bit, so several types can be OR-ed into one compatibility set.
        /// All of them fit in the lower five bits, which is what the 0x1f mask in parsing keeps.
        /// </summary>
        [Flags]
        public enum ConnectionType : int
        {
            POLLED = 0x01,
            STROBED = 0x02,
            COS = 0x04,
            CYCLIC = 0x08,
            MULTICAST_POLL = 0x10
        }

        public enum WatchdogTimeoutAction : byte
        {
            TRANSITION_TO_TIMEOUT = 0x00,
            AUTO_DELETE = 0x01,
            AUTO_RESET = 0x02,
            DEFERRED_DELETE = 0x03
        };

		/// <summary>
		/// Requested packet interval (in ms).
		/// </summary>
		public uint uiRPI = 75;		// Default value 75

		/// <summary>
		/// Type of connection.
		/// </summary>
        private ConnectionType eType = ConnectionType.CYCLIC;

		/// <summary>
		/// Compatibility field for connection editor.
		/// Stores, wich types of this connection are compatible with connected i/o entry.
		/// </summary>
        public ConnectionType eCompatibilityField = ConnectionType.POLLED | ConnectionType.STROBED | ConnectionType.COS | ConnectionType.CYCLIC | ConnectionType.MULTICAST_POLL;

		/// <summary>
		/// Action to take on timeout.
		/// </summary>
        public WatchdogTimeoutAction eTimeoutAction = WatchdogTimeoutAction.TRANSITION_TO_TIMEOUT; // Default value

        public COSCyclicSettings CoSCyclicSettings = new COSCyclicSettings();

        #region Property: Type of Connection
        /// <summary>
		/// Type of connection
		/// </summary>
        public ConnectionType Type
        {
            get { return this.eType; }
            set { eType = value; }
        }
        /// <summary>
        /// Returns or sets the type with all additional flags.
        /// </summary>
        public byte ConfigType
        {
            get
            {
                // The acknowledgement flag changes the encoding only for COS and CYCLIC. Example:
                // COS with acknowledgement gives 16, CYCLIC with acknowledgement gives 32, COS
                // without it gives 4, and POLLED gives 1 whatever the flag says.
                if ((this.eType == ConnectionType.COS) ||
                    (this.eType == ConnectionType.CYCLIC))
                {
                    if (this.CoSCyclicSettings.bAcknowledgedConnection)
                    {
                        return this.eType == ConnectionType.COS ?
                            (byte)16 :
                            (byte)32;
                    }

                    return (byte)this.eType;
                }

                return (byte)this.eType;
            }

            // This is the inverse of the getter, so 16 or 32 set both the type and the flag. Every
            // other byte clears the flag.
            set
            {
                switch (value)
                {
                    case 16:
                        this.eType = ConnectionType.COS;
                        this.CoSCyclicSettings.bAcknowledgedConnection = true;
                        break;
                    case 32:
                        this.eType = ConnectionType.CYCLIC;
                        this.CoSCyclicSettings.bAcknowledgedConnection = true;
                        break;
                    default:
                        // The byte is cast without any check. Example: 1 becomes POLLED, while 3
                        // is stored as POLLED|STROBED, which ToString reports as "unknown".
                        this.eType = (ConnectionType)value;
                        this.CoSCyclicSettings.bAcknowledgedConnection = false;
                        break;
                }
            }
        }        
        #endregion

        public bool bInputEnabled = false;
        public DeviceNetIOEntry InputObject = null;

        public bool bOutputEnabled = false;
        public DeviceNetIOEntry OutputObject = null;

        /// <summary>
        /// Indicates if an additional Output bit should be transmitted for strobed connections.
        /// </summary>
        public bool bUseOutputBit = false;

        #region Methods: Read/Write

        /// <summary>
        /// Parses a connection line and initializes this IO entry
        /// </summary>
        /// <param name="stLine">Line to parse.</param>
        /// <param name="IOInfoSection"></param>
        /// <returns>true, if successfully initialized.</returns>
        public bool ParseConnectionLine(string stLine, CIPEDSFile.IOInfoSection IOInfoSection)
        {
            // The fields are read by position: 0 holds the capabilities, 1 the input entry key and
            // 2 the output entry key. Fields after the third are never read.
            string[] strings = CIPHelper.SplitLine(stLine);

            int iPosition = 0;

            System.Globalization.NumberStyles numberstyle = System.Globalization.NumberStyles.None;

            foreach (string s in strings)
            {
                // A value is lower-cased and loses its "0x" prefix so it can be parsed as hex.
                // Example: "0x1F" becomes "1f" and parses to 31.
                string stParsedLine = s.Trim().ToLowerInvariant();
                if (stParsedLine.StartsWith("0x"))
                {
                    numberstyle = System.Globalization.NumberStyles.HexNumber;
                    stParsedLine = stParsedLine.Replace("0x", "");
                }
                else
                    numberstyle = System.Globalization.NumberStyles.Integer;

                switch (iPosition)
                {
                    case 0:
                        {
                            // Connection capabilities. Only the lower 5 bits are used.
                            ushort compat = 0;
                            // If the parse fails, compat is left at 0, so the connection allows no
                            // types.
                            ushort.TryParse(stParsedLine, numberstyle, null, out compat);
                            // Example: 0x3F is masked to 0x1F, which allows all five connection
                            // types.
                            compat &= 0x1f;
                            this.eCompatibilityField = (ConnectionType)compat;
                        }
                        break;

                    case 1:
                        {
                            // Input io obj pointer
                            ushort InputPtr = 0;
                            // If the key does not parse, InputObject keeps its earlier value, and
                            // the enabled flag then follows that earlier entry.
                            if (ushort.TryParse(stParsedLine, numberstyle, null, out InputPtr))
                                this.InputObject = IOInfoSection.GetInputByKey(InputPtr);
                            this.bInputEnabled = this.InputObject != null ? true : false;
                        }
                        break;

                    case 2:
                        {
                            // Output io obj pointer
                            ushort OutputPtr = 0;
                            // The output entry follows the same rule as the input entry: an
                            // unparsable key leaves the previous OutputObject in place.
                            if (ushort.TryParse(stParsedLine, numberstyle, null, out OutputPtr))
                                this.OutputObject = IOInfoSection.GetOutputByKey(OutputPtr);
                            this.bOutputEnabled = this.OutputObject != null ? true : false;
                        }
                        // Once the third field has been handled, the method reports success,
                        // whether or not its key parsed.
                        return true;
                }
                ++iPosition;
            }
            // This is reached only when the line has fewer than three fields.
            return false;
        }

        /// <summary>
        /// Clones the object to this object.
        /// </summary>
        /// <param name="original">DeviceNetConnection to clone.</param>
        public void Clone(DeviceNetConnection original)
        {
            this.uiRPI = original.uiRPI;
            this.eType = original.eType;
            // Copies the struct by value, so changing the acknowledgement flag later does not
            // touch the original.
            this.CoSCyclicSettings = original.CoSCyclicSettings;
            this.eCompatibilityField = original.eCompatibilityField;
            this.eTimeoutAction = original.eTimeoutAction;

            if (original.InputObject != null)
            {
                // The I/O entries are deep-copied into new objects, so editing the copy's entries
                // leaves the original's entries unchanged.
                this.InputObject = new DeviceNetIOEntry();
                this.InputObject.Clone(original.InputObject);
            }
            else
                this.InputObject = null;
            this.bInputEnabled = original.bInputEnabled;

            if (original.OutputObject != null)
            {
                this.OutputObject = new DeviceNetIOEntry();
                this.OutputObject.Clone(original.OutputObject);
            }
            else
                this.OutputObject = null;
            this.bOutputEnabled = original.bOutputEnabled;

            this.bUseOutputBit = original.bUseOutputBit;
        }

        public override string ToString()
        {
            // MULTICAST_POLL and any combined flags fall through to "unknown".
            switch (this.eType)
            {
                case ConnectionType.COS:
                    return Strings.CoS;
                case ConnectionType.CYCLIC:
                    return Strings.Cyclic;
                case ConnectionType.POLLED:
                    return Strings.Polled;
                case ConnectionType.STROBED:
                    return Strings.BitStrobed;
                default:
                    return "unknown";
            }
        }
        #endregion Methods: Read/Write
    }
}
