/*
 * Holds live Modbus TCP slave status values that are read through online watchpoints. LoadData
 * records once whether the I/O scanner and master IP parameters exist, and SaveData writes
 * nothing. CreateWatchpoints registers one watchpoint per status parameter, and each callback
 * updates the matching property. RemoveWatchpoints clears them through the same WatchpointManager.
 * LoadData must run before CreateWatchpoints, because the visibility flags it sets decide whether
 * the optional watchpoints are created.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceEditor.Util;


namespace PELTELOR.ElreVia.DeviceEditorModbusTCPSlave
{
    internal class ModbusTCPSlaveStatusModel : AbstractViewModel
    {
        #region Data
        private int _nTimeout;
        private bool _bIOScannerActivity;
        private byte[] _IPMasterAddress;
        private ushort _nInputAssemblySize;
        private ushort _nOutputAssemblySize;
        private ushort _nPort = 502;
        private byte _nUnitID;
        private bool _bInit = false;
        private bool _bIOScannerVisible;
        private bool _bIPMasterVisible;
        
        /// <summary>
        /// One manager owns every watchpoint created here, so RemoveWatchpoints releases them all
        /// together.
        /// </summary>
        private WatchpointManager wm = new WatchpointManager();
        #endregion
        #region Properties
        public int TimeOut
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

        public byte UnitID
        {
            get
            {
                return _nUnitID;
            }
            set
            {
                _nUnitID = value;
                NotifyPropertyChanged("UnitID");
            }
        }

        public ushort Port
        {
            get
            {
                return _nPort;
            }
            set
            {
                _nPort = value;
                NotifyPropertyChanged("Port");
            }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Visibility is fixed on the first call from whether parameters 101 and 102 exist, and
        /// later calls change nothing. No values are read here, since they arrive through
        /// watchpoints.
        /// </summary>
        public override void LoadData(IConnector con)
        {
            if (!_bInit)
            {
                IParameterSet pset = con.HostParameterSet;
                IOScannerVisible = pset.GetParameter(101) != null;
                IPMasterVisible = pset.GetParameter(102) != null;
                _bInit = true;
            }
        }

        /// <summary>
        /// Left empty: this model only displays values and writes nothing back to the connector.
        /// </summary>
        public override void SaveData(IConnector con)
        {
        }

        #endregion

        /// <summary>
        /// Each callback converts the watched value to the property's type with wm.GetValue and
        /// assigns it, which raises PropertyChanged for the view. An exception from any step is
        /// reported through the message service, and watchpoints created before it stay registered.
        /// </summary>
        internal void CreateWatchpoints(IConnector con)
        {
            try
            {
                IParameterSet pset = con.HostParameterSet;
                wm.CreateWatchpoint(pset.GetParameter(100), (varRef) => { TimeOut = wm.GetValue<int>(varRef); });
                wm.CreateWatchpoint(pset.GetParameter(103), (varRef) => { InputAssemblySize = wm.GetValue<ushort>(varRef); });
                wm.CreateWatchpoint(pset.GetParameter(104), (varRef) => { OutputAssemblySize = wm.GetValue<ushort>(varRef); });

                // Optional parameters get watchpoints only when LoadData found them. Parameter 102
                // goes through ReadIP because its value arrives as an array.
                if (IOScannerVisible)
                {
                    wm.CreateWatchpoint(pset.GetParameter(101), (varRef) => { IOScannerActivity = wm.GetValue<bool>(varRef); });
                }
                if (IPMasterVisible)
                {
                    wm.CreateWatchpoint(pset.GetParameter(102), (varRef) => { IPMasterAddress = this.ReadIP(varRef); });
                }
                wm.CreateWatchpoint(pset.GetParameter(107), (varRef) => { UnitID = wm.GetValue<byte>(varRef); });
                wm.CreateWatchpoint(pset.GetParameter(106), (varRef) => { Port = wm.GetValue<ushort>(varRef); });                
            }
            catch (System.Exception ex)
            {
                SystemInstances.Engine.MessageService.Error("Error creating Watchpoints: " + ex.Message);
            }
        }

        /// <summary>
        /// When the reference is valid and its value is an object array, each element becomes a
        /// byte through Convert.ToByte, so the result has as many bytes as the array has elements.
        /// Any other state or value gives four zero bytes.
        /// </summary>
        byte[] ReadIP(IOnlineVarRef varRef)
        {
            if (varRef.State == VarRefState.Valid)
            {
                object[] addr = varRef.Value as object[];
                if (addr != null)
                {
                    return Array.ConvertAll<object, byte>(addr, (o) => Convert.ToByte(o));
                }
            }
            return new byte[4];
        }

        internal void RemoveWatchpoints()
        {
            wm.RemoveWatchpoints();
        }
    }
}
