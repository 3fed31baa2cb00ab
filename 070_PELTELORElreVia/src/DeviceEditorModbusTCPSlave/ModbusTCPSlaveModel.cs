/*
 * Holds the editable Modbus TCP slave settings and moves them between the view and the connector's
 * host parameter set. LoadData reads each parameter by ID through ParameterSetAdapter and raises a
 * change notification for each property. SaveData writes the values back under the same IDs and
 * then resizes the input and output parameter lists to the assembly sizes. Whether the port, I/O
 * scanner and master IP fields apply is decided once, on the first load, from whether their
 * parameters exist. Unit ID validation is exposed through IDataErrorInfo.
 */
using System;
using System.ComponentModel;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorModbusTCPSlave.Util;

namespace PELTELOR.ElreVia.DeviceEditorModbusTCPSlave
{
    public class ModbusTCPSlaveModel : AbstractViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Compared with the value GetConfigVersion reads to choose which way the I/O parameter
        /// lists are resized.
        /// </summary>
        public const uint ConfigVersion3510 = 0x03050100;


        private uint _nTimeout;
        private bool _bTimeoutSelected;
        private bool _bIOScannerActivity;
        private bool _bIOScannerVisible;
        private byte[] _IPMasterAddress;
        private bool _bIPMasterVisible;
        private ushort _nInputAssemblySize;
        private ushort _nOutputAssemblySize;
        private byte _EtherNetProtocol;
        private bool _bEthernetProtocolVisible;
        /// <summary>
        /// These defaults hold until the first LoadData replaces them from the parameter set.
        /// </summary>
        private ushort _nPort = 502;
        private bool _bPortEditable = true;
        /// <summary>
        /// Held as text: SaveData writes it only when it parses as a byte, and the IDataErrorInfo
        /// indexer validates it.
        /// </summary>
        private string _sUnitID;

        public uint TimeOut
        {
            get
            {
                return _nTimeout;
            }
            set
            {
                _nTimeout = value;
                NotifyPropertyChanged("TimeOut");
            }
        }

        public bool TimeOutSelected
        {
            get
            {
                return _bTimeoutSelected;
            }
            set
            {
                _bTimeoutSelected = value;
                NotifyPropertyChanged("TimeOutSelected");
            }
        }

        public bool TimeoutEnabled
        {
            get
            {
                return this.TimeOutSelected;
            }
        }

        public bool IOScannerActivity
        {
            get
            {
                return _bIOScannerActivity;
            }
            set
            {
                _bIOScannerActivity = value;
                NotifyPropertyChanged("IOScannerActivity");
            }
        }

        public bool IOScannerVisible
        {
            get
            {
                return _bIOScannerVisible;
            }
            set
            {
                _bIOScannerVisible = value;
                NotifyPropertyChanged("IOScannerVisible");
            }
        }

        public byte[] IPMasterAddress
        {
            get
            {
                return _IPMasterAddress;
            }
            set
            {
                _IPMasterAddress = value;
                NotifyPropertyChanged("IPMasterAddress");
            }
        }

        public bool IPMasterVisible
        {
            get
            {
                return _bIPMasterVisible;
            }
            private set
            {
                _bIPMasterVisible = value;
                NotifyPropertyChanged("IPMasterVisible");
            }
        }

        public ushort InputAssemblySize
        {
            get
            {
                return _nInputAssemblySize;
            }
            set
            {
                _nInputAssemblySize = value;
                NotifyPropertyChanged("InputAssemblySize");
            }
        }

        public ushort OutputAssemblySize
        {
            get
            {
                return _nOutputAssemblySize;
            }
            set
            {
                _nOutputAssemblySize = value;
                NotifyPropertyChanged("OutputAssemblySize");
            }
        }

        public byte EtherNetProtocol
        {
            get
            {
                return _EtherNetProtocol;
            }
            set
            {
                _EtherNetProtocol = value;
                NotifyPropertyChanged("EtherNetProtocol");
            }
        }

        public bool EthernetProtocolVisible
        {
            get
            {
                return _bEthernetProtocolVisible;
            }
            private set
            {
                _bEthernetProtocolVisible = value;
                NotifyPropertyChanged("EthernetProtocolVisible");
            }
        }

        public ushort Port
        {
            get { return _nPort; }
            set { _nPort = value; NotifyPropertyChanged("Port"); }
        }

        public bool PortEditable
        {
            get { return _bPortEditable; }
            private set { _bPortEditable = value; NotifyPropertyChanged("PortEditable"); }
        }

        public string UnitID {
            get { return _sUnitID; }
            set { _sUnitID = value; NotifyPropertyChanged("UnitID"); }
        }
        
        /// <summary>
        /// Decides whether a parameter change reloads the model. IDs 0 to 4 and 6 do; any other ID,
        /// including 5 and the unit ID at 7, does not.
        /// </summary>
        public override bool CheckReload(object sender, ParameterChangedEventArgs e)
        {
            long sParameterId = e.Parameter.Id;
            switch (sParameterId)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 6:
                    return true;
            }
            return false;
        }

        bool _bInit = false;
        public override void LoadData(IConnector con)
        {
            var ps = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);
            
            // The existence checks run only on the first load, so parameters added later don't
            // change which fields are shown or editable.
            if (!_bInit)
            {
                PortEditable = ps.readNumber<ushort>(6).Exists;
                IOScannerVisible = ps.readBool(1).Exists;
                IPMasterVisible = ps.readIP(2).Exists;
                _bInit = true;
            }

            InputAssemblySize = ps.readNumber<ushort>(3).NumericValue;
            OutputAssemblySize = ps.readNumber<ushort>(4).NumericValue;

            TimeOut = ps.readNumber<uint>(0).NumericValue;
            // The checkbox is derived from the value: a stored 0 reads as not selected, which
            // matches SaveData writing 0 when it is cleared.
            TimeOutSelected = TimeOut != 0;

            IOScannerActivity = ps.readBool(1).BooleanValue;
            IPMasterAddress = ps.readIP(2).AddressBytes;
            Port = ps.readNumber<ushort>(6).NumericValue;

            byte nUnitID = ps.readNumber<byte>(7).NumericValue;
            // A stored 0 leaves UnitID as it was, which is null if it has never been set.
            if (nUnitID != 0)
                UnitID = nUnitID.ToString();
        }

        public override void SaveData(IConnector con)
        {
            var ps = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);
            
            ps.write(3, InputAssemblySize);
            ps.write(4, OutputAssemblySize);
            
            if (TimeOutSelected)
            {
                ps.write(0, TimeOut);
            }
            else
            {
                ps.write(0, 0);
            }

            // Parameters that were absent on the first load are skipped, so nothing is written to
            // those IDs.
            if (IOScannerVisible)
            {
                ps.write(1, IOScannerActivity);
            }

            if (IPMasterVisible)
            {
                ps.write(2, IPMasterAddress);
            }

            ps.write(6, Port);

            byte nUnitID = 0;
            // Text that fails the parse or doesn't fit a byte leaves parameter 7 with its stored
            // value.
            if (ConvertIEC.TryParseNumeric(UnitID, out nUnitID))
                ps.write(7, nUnitID);

            // Resizing runs after the sizes are written, using the model's current input and
            // output assembly sizes.
            AdjustIOAssemblySize(con);
        }

        /// <summary>
        /// Does nothing when the host set isn't IParameterSet2. Connectors at or above
        /// ConfigVersion3510 resize through IOParameterUtil2. Older ones go through
        /// IOParameterUtil, with word-typed parameters named with IW and QW prefixes.
        /// </summary>
        internal void AdjustIOAssemblySize(IConnector con)
        {
            IParameterSet2 pset = con.HostParameterSet as IParameterSet2;
            if (pset != null)
            {
                if (GetConfigVersion(con) >= ConfigVersion3510)
                {
                    IOParameterUtil2.AdjustInputSize(con, InputAssemblySize);
                    IOParameterUtil2.AdjustOutputSize(con, OutputAssemblySize);
                }
                else
                {
                    IOParameterUtil.AdjustIOAssemblySize(pset, InputAssemblySize, ChannelType.Input, "localTypes:TBitFieldWord", "IW", Strings.InputsDescription);
                    IOParameterUtil.AdjustIOAssemblySize(pset, OutputAssemblySize, ChannelType.Output, "localTypes:TBitFieldWord", "QW", Strings.OutputsDescription);
                }
            }
        }

        internal static uint GetConfigVersion(IConnector con)
        {
            var ps = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);
            // Reads the configuration version as a uint from the parameter with this fixed ID.
            return ps.readNumber<uint>(1879052288L).NumericValue;
        }

        #region IDataErrorInfo Members

        public string Error
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Validates only UnitID: Validator.CheckNumber checks it as a byte with bounds 1 and 247
        /// and returns its message. Every other column reports an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "UnitID":
                        String stError;
                        Validator.CheckNumber<byte>(UnitID, out stError, 1, 247);
                        return stError;
                }
                return string.Empty;
            }
        }

        #endregion
        
        /// <summary>
        /// Sets the timeout without raising PropertyChanged, so listeners such as the update
        /// handler don't see the model as changed.
        /// </summary>
        internal void UpdateTimeOut(uint timeout)
        {
            this._nTimeout = timeout;
        }
    }
}
