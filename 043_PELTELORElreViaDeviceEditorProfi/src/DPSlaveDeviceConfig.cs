/*
 * Exposes a Profibus slave's bus address, baud rate and maximum input and output lengths as
 * bindable properties, loaded from and saved to the connector's host parameter set. The baud rate
 * choices, supported length arrays and modular-station flag are read on the first LoadData only.
 * The editable values are reread on every call. For non-modular stations, saving also resizes the
 * connector's input and output byte assemblies. The indexer checks the address range.
 */
using System.Collections.Generic;


using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorProfibusSlave.Util;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;
using AbstractViewModel = PELTELOR.ElreVia.DeviceEditorProfibusSlave.Util.AbstractViewModel;
using IOParameterUtil = PELTELOR.ElreVia.DeviceEditor.Util.IOParameterUtil;
using PELTELOR.ElreVia.Core;





using System.ComponentModel;


namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave
{
    /// <summary>
    /// ViewModel for slave device
    /// </summary>
    internal class DPSlaveDeviceConfig : AbstractViewModel, IDataErrorInfo
    {
        private const long PARA_ADDRESS = 100;
        private const long PARA_BAUDRATE_SET = 101;
        private const long PARA_MAX_INPUT = 102;
        private const long PARA_MAX_OUTPUT = 103;
        private const long PARA_SUPPORTED_INPUT_LENGTH = 104;
        private const long PARA_SUPPORTED_OUTPUT_LENGTH = 105;
        private const long PARA_MODULAR_STATION = 106;

        private int _nAddress;
        private uint _nBaudrate;
        private ushort _nMaxInputLen;
        private ushort _nMaxOutputLen;
        private List<ExtEnumerationValue<uint>> _supportedBaudrates = new List<ExtEnumerationValue<uint>>();
        private ushort[] _inputSizes;
        private ushort[] _outputSizes;
        private bool _modularStation;
        /// <summary>
        /// Guards the one-time reads, so later LoadData calls never refresh the baud rate list,
        /// length arrays or modular flag.
        /// </summary>
        private bool _bInit = false;

        public int Address
        {
            get { return _nAddress; }
            // Each setter stores the value and raises PropertyChanged without comparing it to the
            // old value.
            set { _nAddress = value; NotifyPropertyChanged("Address"); }
        }

        public uint Baudrate
        {
            get { return _nBaudrate; }
            set { _nBaudrate = value; NotifyPropertyChanged("Baudrate"); }
        }

        public ushort MaxInputLen
        {
            get { return _nMaxInputLen; }
            set { _nMaxInputLen = value; NotifyPropertyChanged("MaxInputLen"); }
        }

        public ushort MaxOutputLen
        {
            get { return _nMaxOutputLen; }
            set { _nMaxOutputLen = value; NotifyPropertyChanged("MaxOutputLen"); }
        }

        public List<ExtEnumerationValue<uint>> SupportedBaudrates
        {
            get { return _supportedBaudrates; }
            private set { _supportedBaudrates = value; NotifyPropertyChanged("SupportedBaudrates"); }
        }

        override public bool CheckReload(object sender, ParameterChangedEventArgs e)
        {
            // Only changes to address, baud rate or the two maximum lengths request a reload.
            // Changes to the supported-length arrays or the modular-station parameter return
            // false.
            long id = e.Parameter.Id;
            switch (id)
            {
                case PARA_ADDRESS:
                case PARA_BAUDRATE_SET:
                case PARA_MAX_INPUT:
                case PARA_MAX_OUTPUT:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Null until LoadData finds the supported input length array, and stays null if that array
        /// does not exist.
        /// </summary>
        public ushort[] InputSizes
        {
            get { return _inputSizes; }
        }

        public ushort[] OutputSizes
        {
            get { return _outputSizes; }
        }

        public bool ModularStation
        {
            get { return _modularStation; }
            // Has no change notification, unlike the editable properties.
            private set { _modularStation = value; }
        }

        /// <summary>
        /// Load dp device config data
        /// </summary>
        /// <param name="con">device connector</param>
        override public void LoadData(IConnector con)
        {
            ParameterSetAdapter paraAdapter = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);
           
            if (!_bInit)
            {
                _bInit = true;
                // determine supported baud rates
                ExtEnumerationValue<uint>[] enumValues = paraAdapter.ReadEnumeration<uint>(PARA_BAUDRATE_SET).EnumValues;
                SupportedBaudrates = new List<ExtEnumerationValue<uint>>(enumValues);

                // determine max input/output length
                ArrayParameter<ushort> arrayPara = paraAdapter.ReadArray<ushort>(PARA_SUPPORTED_INPUT_LENGTH);
                if (arrayPara.Exists)
                    _inputSizes = ((ushort[])arrayPara);

                arrayPara = paraAdapter.ReadArray<ushort>(PARA_SUPPORTED_OUTPUT_LENGTH);
                if (arrayPara.Exists)
                    _outputSizes = ((ushort[])arrayPara);

                IParameter modSta = con.HostParameterSet.GetParameter(PARA_MODULAR_STATION);
                if (modSta != null)
                    ModularStation = paraAdapter.ReadBool(PARA_MODULAR_STATION).BooleanValue;
                else
                    ModularStation = false;

            }
            // Read as int here, while DPDeviceData reads the same parameter as byte.
            int nAddr = paraAdapter.ReadNumber<int>(PARA_ADDRESS).NumericValue;
            Address = nAddr;

            Baudrate = paraAdapter.ReadNumber<uint>(PARA_BAUDRATE_SET).NumericValue;
           
            MaxInputLen = paraAdapter.ReadNumber<ushort>(PARA_MAX_INPUT).NumericValue;
            MaxOutputLen = paraAdapter.ReadNumber<ushort>(PARA_MAX_OUTPUT).NumericValue;
        }

        /// <summary>
        /// Save dp device config data
        /// </summary>
        /// <param name="con">device connector</param>
        override public void SaveData(IConnector con)
        {
            ParameterSetAdapter paraAdapter = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);
           
            // All four editable values are written back before any assembly adjustment.
            paraAdapter.Write(PARA_ADDRESS, Address);
            paraAdapter.Write(PARA_BAUDRATE_SET, Baudrate);
            paraAdapter.Write(PARA_MAX_INPUT, MaxInputLen);
            paraAdapter.Write(PARA_MAX_OUTPUT, MaxOutputLen); 
            // Modular stations keep their assemblies unchanged.
            if (!ModularStation)
            {
                AdjustIOAssemblySize(con);
            }
        }

        /// <summary>
        /// Uses the current MaxInputLen and MaxOutputLen, so LoadData or the setters must run
        /// first, as UpdateSlave does.
        /// </summary>
        internal void AdjustIOAssemblySize(IConnector con) 
        {
            IParameterSet2 parameterSet = con.HostParameterSet as IParameterSet2;
            // Does nothing when the host parameter set is not an IParameterSet2.
            if (parameterSet != null)
            {
                // set max input size
                IOParameterUtil.AdjustIOAssemblySize(parameterSet, MaxInputLen, ChannelType.Input, "local:TBitFieldByte", "IB", null);
                // set max ouput size
                IOParameterUtil.AdjustIOAssemblySize(parameterSet, MaxOutputLen, ChannelType.Output, "local:TBitFieldByte", "QB", null);
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// not required by WPF
        /// </summary>
        public string Error
        {
            // The object-level error is always empty, because validation happens per property
            // through the indexer.
            get { return string.Empty; }
        }

        /// <summary>
        /// check address for valid range (1.. 126)
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                // Only Address is validated: 0 and 127 return the range message, 1 and 126 pass,
                // and any other column returns empty.
                if (columnName == "Address")
                {
                    if (Address < 1 || Address > 126)
                    {
                        return string.Format(Util.Res.ErrorValueNotInRange, 1, 126);
                    }
                }
                return string.Empty;
            }
        }

        #endregion
    }
}
