using System;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    /// <summary>
    /// Constants used in the plugin
    /// </summary>
    public abstract class J1939Constants
    {
        /// <summary>
        /// Protected constructor; the class only carries static values.
        /// </summary>
        protected J1939Constants()
        {
        }
        #region Module Type
        /// <summary>
        /// module type of the J1939 management device
        /// </summary>
        public static readonly int MANAGER_TYPE = 0x18;
        /// <summary>
        /// Module type of ECU device
        /// </summary>
        public static readonly int DEVICE_TYPE = 0x19;
        #endregion

        #region Manager Parameter IDs
        /// <summary>
        /// Param ID of Databasename
        /// </summary>
        public static readonly long MANAGER_DATABASE_NAME = 0;
        #endregion

        #region Device Parameter IDs
        /// <summary>
        /// Param ID of PreferedAddress
        /// </summary>
        public static readonly long ECU_PREFERRED_ADDRESS = 0x0000;
        /// <summary>
        /// Param ID of Name
        /// </summary>
        public static readonly long ECU_NAME = 0x0001;
        /// <summary>
        /// Param ID of LocalDevice
        /// </summary>
        public static readonly long ECU_LOCALDEVICE = 0x0002;
        #endregion

        #region plugin namespace
        public static readonly string TYPE_NAMESPACE = "localTypes";
        public static readonly string BITFIELD_TYPE_PREFIX = "TBitField";
        public static readonly string BYTEARRAY_TYPE_PREFIX = "TByteArray";
        #endregion

        #region PLC Parameter IDs
        /////////////////////////////////////////////////////////////////////////////////
        // Parameter IDs
        //
        //
        //  Database params                                                         RO?
        //		Databasename			S	MANAGER_DATABASE_NAME				        RO
        // 
        //	RxPGs:
        //      NumberOfRxPGs			I   NUMBER_OF_RXPGs_ID                          RO
        //		Param ID of RxPG i      I   FIRST_RXPG_OFFLINE_ID	+ i * PG_OFFSET		RO
        //		-> Len, PGN
        //      -> RxSignals:
        //  		NumberOfRxSignals   I   dwPGParamID + PG_RX_SIGNAL_OFFSET           RO
        //          Param ID of RxSig j I   NextSigID   + j	* 4                         RO
        //          -> specification, value input(s)/output(s), function block
        //
        //  TxPGs:
        //      NumberOfTxPGs			I   NUMBER_OF_TXPGs_ID                          RO
        //  	Param ID of TxPG i      I	FIRST_TXPG_OFFLINE_ID + i * PG_OFFSET		RO
        //		-> Len, PGN
        //      -> TxSignals:
        //  		NumberOfTxSignals   I   dwPGParamID + PG_TX_SIGNAL_OFFSET           RO
        //          Param ID of TxSig   I   NextSigID   + j * 4                         RO
        //          -> specification, value input(s)/output(s), function block
        // 
        //
        // For Plug and PLay, all signals of one PG are being listet in a single array. 
        // To save memory there are defines to calculate pointer position in mem instead of 
        // saving evry signals poniter.
        //    ---------
        //   |   Sig0  |
        //   |    .    |
        //   |    .    |	
        //   |    .    |
        //   |  Sign n |
        //    ---------

        public static readonly long NUMBER_OF_TXPGs_ID = 0x0100 << 16;
        /// <summary>
        /// Worked numbers: the count ID is 0x01000000 and PG i sits at 0x01001000 + i * 0x1000. The
        /// last slot is 0x01FFF000, which gives 4095 transmit PG slots.
        /// </summary>
        public static readonly long FIRST_TXPG_OFFLINE_ID = (0x0100 << 16) + 0x1000;
        public static readonly long LAST_TXPG_OFFLINE_ID = (0x200 << 16) - 0x1000;

        /// <summary>
        /// Receive IDs follow the same layout one block higher: count 0x02000000, first PG
        /// 0x02001000, last 0x02FFF000. The transmit range ends 0x1000 below this count ID.
        /// </summary>
        public static readonly long NUMBER_OF_RXPGs_ID = 0x0200 << 16;
        public static readonly long FIRST_RXPG_OFFLINE_ID = (0x0200 << 16) + 0x1000;
        public static readonly long LAST_RXPG_OFFLINE_ID = (0x300 << 16) - 0x1000;

        /// <summary>
        /// Each PG owns 0x1000 consecutive IDs. At four IDs per signal, that is room for 1024
        /// signal slots per PG.
        /// </summary>
        public static readonly long PG_OFFSET = 0x1000;

        /// <summary>
        /// Each signal takes four consecutive IDs: value, length, start byte and offset, as laid
        /// out in the table above.
        /// </summary>
        public static readonly long SIGNAL_OFFSET = 4;
        #endregion

        #region TxPGs and RxPGs with Parameters
        public static readonly string PG_OFFLINE_PARAMS_TYPE = "PG_Offline_Params";

        public static readonly string PG_OFFLINE_NAME = "PGNName";

        public static readonly string PG_OFFLINE_DESC = "PGNDescription";
        #endregion

        #region Transmit PGs with Parameters
        public static readonly string PG_ONLINE_PARAMS_TYPE = "PG_Online_Params";

        /// <summary>
        /// These are the same names as the peer-to-peer set below. Which set a parameter belongs to
        /// follows from its section type, not from the name.
        /// </summary>
        public static readonly string PG_ONLINE_PGN = "PGN";
        public static readonly string PG_ONLINE_LENGTH = "Length";
        #endregion

        #region Receive PGs with Parameters
        public static readonly string PG_P2PONLINE_PARAMS_TYPE = "PG_P2POnline_Params";

        public static readonly string PG_P2PONLINE_PGN = "PGN";
        public static readonly string PG_P2PONLINE_LENGTH = "Length";
        public static readonly string PG_P2PONLINE_SOURCEADDRESS = "SourceAddress";
        #endregion

        #region Transmission parameters
        public static readonly string PG_TRANSMISSION_TYPE = "PG_Transmission_Params";

        public static readonly string PG_TRANSMISSION_PRIORITY = "Priority";
        public static readonly string PG_TRANSMISSION_TRANS_MODE = "TransmissionMode";
        public static readonly string PG_TRANSMISSION_CYCLETIMEFACTOR = "CycleTimeFactor";
        public static readonly string PG_TRANSMISSION_DEST_ADDRESS = "DestinationAddress";
        #endregion

        #region Signal Params
        //	Signal params offline				S   PGSignalFirstParamID		+ j  RO
        public static readonly string SIGNAL_OFFLINE_PARAMS_TYPE = "Signal_Offline_Params";

        public static readonly string SIGNAL_OFFLINE_SPN = "SPN";
        public static readonly string SIGNAL_OFFLINE_SPNNAME = "Name";
        public static readonly string SIGNAL_OFFLINE_DESC = "Description";
        public static readonly string SIGNAL_OFFLINE_UNIT = "Unit";
        public static readonly string SIGNAL_OFFLINE_MIN = "Min";
        public static readonly string SIGNAL_OFFLINE_MAX = "Max";

        // 	Signal params online
        // RxSignal j in PG_i
        //      SPN s:  value					S   i * PG_OFFSET + s * 4               W
        //      Length:							I   i * PG_OFFSET + s * 4 + 1           RO
        //      StartByte:						I   i * PG_OFFSET + s * 4 + 2           RO
        //      Offset:							I   i * PG_OFFSET + s * 4 + 3           RO
        //
        public static readonly long PGSIGNAL_OFFSET = 4 << 2;

        public static readonly string SIGNAL_ONLINE_PARAMS_TYPE = "Signal_Online_Params";

        public static readonly string SIGNAL_ONLINE_BITSIZE = "BitSize";
        public static readonly string SIGNAL_ONLINE_BITPOS = "BitPos";
        #endregion

        #region Signal Convert Params
        //	 Signal params convert online:		S   i * PG_OFFSET
        //          + s * 4 + PGSIGNAL_OFFSET	
        //  	         - Bit 0...3         Raw Data type(RAWType)	
        //  	         - Bit 4...9	     Signal Data type(SignalType)	
        //  	         - Bit 10 ...11		 Exit Type(ImpCast)
        //  	         - Bit 12...13 free
        //               - Bit 14...30		 flags
        //               - offset:	        Exit Pointer
        //  Signal type (see IEC Type)
        //                 BOOL					1
        //                 BYTE					2
        //                 WORD					3
        //                 DWORD					4
        //                 SINT					5
        //                 USINT				6
        //                 INT					7
        //                 UINT					8
        //                 DINT					9
        //                 UDINT				   10
        //                 REAL					   11
        //                 STRING				12
        //                 TIME					13
        //                 DULONG				14
        //
        //  Exit offset in modul (Pointer in modul)
        //
        //        - <-------         32 Bits    ------->
        //        - <-   8 Bits  -><-            24 Bits                  ->
        //        -  -----------------------------------------------------------
        //        - |   Data Type  |            Pointer in Modul             |
        //        -  -----------------------------------------------------------

        public static readonly string SIGNAL_CONVERT32_PARAMS_TYPE = "Signal_Convert_Params_32";
        /// <summary>
        /// The 32- and 64-bit convert sets share the field names below.
        /// </summary>
        public static readonly string SIGNAL_CONVERT64_PARAMS_TYPE = "Signal_Convert_Params_64";

        public static readonly string SIGNAL_CONVERT_FLAGS = "Flags";

        public static readonly string SIGNAL_CONVERT_RAWDATATYPE = "RAWType";
        public static readonly string SIGNAL_CONVERT_DATATYPE = "SignalType";
        public static readonly string SIGNAL_CONVERT_PSIGVALUE = "pSigValue";
        public static readonly string SIGNAL_CONVERT_SCALING = "Scaling";
        public static readonly string SIGNAL_CONVERT_OFFSET = "Offset";
        #endregion
    }
}
