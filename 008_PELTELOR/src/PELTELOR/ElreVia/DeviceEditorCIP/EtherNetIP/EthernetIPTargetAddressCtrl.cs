/*
 * Shows the connector's host parameter 256 as a four-byte IP address and writes edits back to it.
 * LoadParameter raises a reload flag while it fills the address control, so any field-change
 * events fired during loading are dropped and only later edits reach InvokeOnSettingsChanged.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorCIP.Ctrl;

namespace PELTELOR.ElreVia.DeviceEditorCIP.EthernetIP
{
    public partial class EthernetIPTargetAddressCtrl : ControlGroupBase, IControlGroup
    {
        #region Constructors
        public EthernetIPTargetAddressCtrl()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods Overrides

        public void SaveParameter(IConnector con)
        {
            // If the connector has no parameter 256, nothing is written and the edited address is
            // lost.
            if (con.HostParameterSet.Contains(256L))
            {
                byte[] bytes = _ipAddressCtrl.GetAddressBytes();
                con.HostParameterSet.GetParameter(256L).Value = CIPHelper.ConvertArrayToString(bytes);
            }
        }

        public void LoadParameter(IConnector con)
        {
            _bReloadActive = true;
            if (con.HostParameterSet.Contains(256L))
            {
                string val = con.HostParameterSet.GetParameter(256L).Value;
                // A null or empty value leaves the control showing whatever address it held
                // before.
                if (val != null && val != String.Empty)
                {
                    // The stored string is turned into bytes by CIPHelper. If that fails or does
                    // not give exactly four bytes, the control falls back to an all-zero address.
                    byte[] bytes = CIPHelper.ConvertStringToArray(val, 4);
                    if (bytes != null && bytes.Length == 4)
                        _ipAddressCtrl.SetAddressBytes(bytes);
                    else
                    {
                        bytes = new byte[4];
                        _ipAddressCtrl.SetAddressBytes(bytes);
                    }
                }
            }
            _bReloadActive = false;
        }
        #endregion

        #region Event Methods
        private void _ipAddressCtrl_FieldChangedEvent(object sender, IPAddressControlLib.FieldChangedEventArgs e)
        {
            if (!_bReloadActive)
                InvokeOnSettingsChanged(sender, e);
        }

        #endregion

        #region Member Variables
        private bool _bReloadActive = false;
        public IPAddressControlLib.IPAddressControl _ipAddressCtrl;
        #endregion
    }
}
