using System;
using System.ComponentModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorModbusSerialSlave.Util;

namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave
{
    /// <summary>
    /// Editor model of the serial slave's configuration (twin of the Modbus TCP slave's model). It
    /// loads from and saves to the connector's host parameters (ParamIDs) and, from configuration
    /// version 0x03050100 on, sizes the Inputs/Outputs WORD arrays with IOParameterUtil2.
    /// </summary>
    public class ModbusSerialSlaveModel : IParameterDataModel
    {
        public const uint ConfigVersion3510 = 0x03050100;

        private decimal _nUnitID = 1;
        private uint _nTimeout;
        private bool _bTimeoutSelected;
        private ushort _nInputAssemblySize;
        private ushort _nOutputAssemblySize;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        public decimal UnitID
        {
            get { return _nUnitID; }
            set { _nUnitID = value; NotifyPropertyChanged("UnitID"); }
        }

        public uint TimeOut
        {
            get { return _nTimeout; }
            set { _nTimeout = value; NotifyPropertyChanged("TimeOut"); }
        }

        public bool TimeOutSelected
        {
            get { return _bTimeoutSelected; }
            set { _bTimeoutSelected = value; NotifyPropertyChanged("TimeOutSelected"); NotifyPropertyChanged("TimeoutEnabled"); }
        }

        public bool TimeoutEnabled
        {
            get { return TimeOutSelected; }
        }

        public ushort InputAssemblySize
        {
            get { return _nInputAssemblySize; }
            set { _nInputAssemblySize = value; NotifyPropertyChanged("InputAssemblySize"); }
        }

        public ushort OutputAssemblySize
        {
            get { return _nOutputAssemblySize; }
            set { _nOutputAssemblySize = value; NotifyPropertyChanged("OutputAssemblySize"); }
        }

        /// <summary>
        /// A change of one of the slave's parameters reloads the editor.
        /// </summary>
        public bool CheckReload(object sender, ParameterChangedEventArgs e)
        {
            switch (e.Parameter.Id)
            {
                case ParamIDs.UnitID:
                case ParamIDs.Timeout:
                case ParamIDs.InputAssemblySize:
                case ParamIDs.OutputAssemblySize:
                    return true;
            }
            return false;
        }

        public void LoadData(IConnector con)
        {
            ParameterSetAdapter ps = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);
            UnitID = ps.ReadNumber<byte>(ParamIDs.UnitID).NumericValue;
            TimeOut = ps.ReadNumber<uint>(ParamIDs.Timeout).NumericValue;
            // A stored timeout of zero means the timeout is off.
            TimeOutSelected = TimeOut != 0;
            InputAssemblySize = ps.ReadNumber<ushort>(ParamIDs.InputAssemblySize).NumericValue;
            OutputAssemblySize = ps.ReadNumber<ushort>(ParamIDs.OutputAssemblySize).NumericValue;
        }

        public void SaveData(IConnector con)
        {
            ParameterSetAdapter ps = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);
            ps.Write(ParamIDs.UnitID, (object)(byte)UnitID);
            ps.Write(ParamIDs.Timeout, (object)(TimeOutSelected ? TimeOut : 0u));
            ps.Write(ParamIDs.InputAssemblySize, (object)InputAssemblySize);
            ps.Write(ParamIDs.OutputAssemblySize, (object)OutputAssemblySize);
            // The arrays follow the sizes just saved; older configurations keep the per-register
            // parameters of their description.
            if (GetConfigVersion(con) >= ConfigVersion3510)
            {
                IOParameterUtil2.AdjustInputSize(con, InputAssemblySize);
                IOParameterUtil2.AdjustOutputSize(con, OutputAssemblySize);
            }
        }

        internal static uint GetConfigVersion(IConnector con)
        {
            ParameterSetAdapter ps = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);
            return ps.ReadNumber<uint>(1879052288L).NumericValue;
        }

        /// <summary>
        /// Sets the timeout without PropertyChanged, so the model does not count as changed.
        /// </summary>
        internal void UpdateTimeOut(uint timeout)
        {
            _nTimeout = timeout;
        }
    }
}
