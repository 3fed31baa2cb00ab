using System;
using PELTELOR.ElreVia.DeviceEditorEthercat;

namespace PELTELOR.ElreVia.Ethercat
{
    /// <summary>
    /// One online service of ETCServices: the master instance and slave it goes to, its type and
    /// payload, and its callbacks. Its reference number is new for each service; the response carries
    /// it back, so that a response is given only to the service it belongs to.
    /// </summary>
    public class ETCOnlineService : IETCOnlineService
    {
        private readonly IETCServices _etcService;
        private readonly Guid _referenceNumber = Guid.NewGuid();

        public ETCOnlineService(IETCServices etcService)
        {
            _etcService = etcService;
        }

        public IETCServices EtcService
        {
            get { return _etcService; }
        }

        public Guid ReferenceNumber
        {
            get { return _referenceNumber; }
        }

        public uint ModuleInstance { get; set; }

        public ushort SlaveAddress { get; set; }

        public ETCOnlineServiceType ServiceType { get; set; }

        public object Service { get; set; }

        public EtcWriterCallback WriterCallback { get; set; }

        public EtcReaderCallback ReaderCallback { get; set; }

        public AsyncCallback ServiceEndCallback { get; set; }
    }

    /// <summary>A CoE SDO read or write, sent in packets of at most 255 bytes.</summary>
    public class ETCCoERequestResponse
    {
        public enum ETCCoESDOCommands : byte
        {
            SDOREAD = 1,
            SDOWRITE = 2,
            SDOREADRESPONSE = 3,
            SDOWRITERESPONSE = 4,
            SDOERROR = 5
        }

        public ETCCoESDOCommands bySDOCommand;
        public ushort uiIndex;
        public byte bySubIndex;
        /// <summary>Size of the whole object's data.</summary>
        public ushort uiCompleteDataSize;
        /// <summary>Offset of the packet in the data.</summary>
        public ushort uiPacketOffset;
        public byte byPacketSize;
        /// <summary>The whole data: written, or read so far.</summary>
        public byte[] byData = new byte[0];
    }

    /// <summary>Sets (or, with AutoIncrementAddress, sets by auto-increment position) the station alias of a slave.</summary>
    public class ETCAliasAddressCommand
    {
        private readonly ushort _usAliasAddress;
        private readonly bool _bAutoIncrementAddress;

        public ETCAliasAddressCommand(ushort usAliasAddress, bool bAutoIncrementAddress)
        {
            _usAliasAddress = usAliasAddress;
            _bAutoIncrementAddress = bAutoIncrementAddress;
        }

        public ushort AliasAddress
        {
            get { return _usAliasAddress; }
        }

        public bool AutoIncrementAddress
        {
            get { return _bAutoIncrementAddress; }
        }
    }

    /// <summary>Requests an EtherCAT state (AL state codes) of a slave.</summary>
    public class ETCopModeCommand
    {
        public enum OpModes : byte
        {
            Init = 1,
            Preop = 2,
            Bootstrap = 3,
            SafeOp = 4,
            Operational = 8
        }

        private readonly OpModes _opMode;

        public ETCopModeCommand(OpModes opMode)
        {
            _opMode = opMode;
        }

        public OpModes opMode
        {
            get { return _opMode; }
        }
    }

    /// <summary>A file (FoE) or EEPROM transfer, sent in packets.</summary>
    public class ETCUpDownload
    {
        public enum Response : byte
        {
            ReadResponse = 1,
            WriteResponse = 2,
            ErrorResponse = 3
        }

        public string stFilename = string.Empty;
        /// <summary>The file name on the slave (at most 81 ASCII characters).</summary>
        public string stFoeFileName = string.Empty;
        public uint uiPassword;
        public Response byResponse;
        public uint uiCompleteDataSize;
        public uint uiPacketOffset;
        public ushort uiPacketSize;
        public byte[] byData = new byte[0];
        /// <summary>The data written, to compare with what is read back.</summary>
        public byte[] byCompareData = new byte[0];
    }
}
