/*
 * Edits a DeviceNet scanner's node ID (0 to 63 in the spinner) and copies it to and from host
 * parameter 256 of an IConnector. LoadParameter fills the spinner, SaveParameter writes it back as
 * decimal text, and spinner edits made by the user are passed on through InvokeOnSettingsChanged.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditorCIP.Ctrl;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet
{
    public partial class DeviceNetScannerAddressCtrl : ControlGroupBase, IControlGroup
    {
        /// <summary>
        /// True only while LoadParameter fills the spinner, so values set from stored data are not
        /// reported as user changes.
        /// </summary>
        private bool _bReloadActive = false;

        public DeviceNetScannerAddressCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null connector or a missing parameter 256 leaves everything unchanged; a node ID of 5
        /// is stored as "5".
        /// </summary>
        public void SaveParameter(IConnector con)
        {
            if (con == null)
            {
                return;
            }
            if (con.HostParameterSet.Contains(256))
            {
                IParameter ipAddr = con.HostParameterSet.GetParameter(256);
                if (ipAddr != null)
                {
                    ipAddr.Value = _numNodeID.Value.ToString();
                }
            }
        }

        public void LoadParameter(IConnector con)
        {
            _bReloadActive = true;
            if (con != null && con.HostParameterSet.Contains(256))
            {
                IParameter ipAddr = con.HostParameterSet.GetParameter(256);
                if (ipAddr != null)
                {
                    try
                    {
                        // TryParse writes 0 on failure, replacing this 1; text such as "100"
                        // parses but is above the maximum of 63, so the Value setter throws and
                        // the catch loads 1.
                        ushort iStationAddr = 1;
                        ushort.TryParse(ipAddr.Value, out iStationAddr);
                        _numNodeID.Value = iStationAddr;
                    }
                    catch
                    {
                        _numNodeID.Value = 1;
                    }
                }
            }
            _bReloadActive = false;
        }

        private void _numNodeAddress_ValueChanged(object sender, EventArgs e)
        {
            if (_bReloadActive == false)
            {
                InvokeOnSettingsChanged(sender, e);
            }
        }
    }
}
