/*
 * Edits an EtherNet/IP connector's BootP settings (MAC address, BootP enable and store-IP flag) by
 * copying them between the on-screen controls and the connector's HostParameterSet. LoadParameter
 * fills the controls with the reload flag set, so the change handlers do not report those
 * assignments. SaveParameter writes the control values back as strings. User edits reach the base
 * class through InvokeOnSettingsChanged. The BootP checkbox enables or disables the panel that
 * holds the MAC and store-IP controls.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditorCIP.Ctrl;
using PELTELOR.ElreVia.DeviceObject;
using FlexFieldControlLib;

namespace PELTELOR.ElreVia.DeviceEditorCIP.EthernetIP
{
    public partial class EthernetIPTargetBootPCtrl : ControlGroupBase, IControlGroup
    {
        /// <summary>
        /// Parameter ids looked up in the connector's HostParameterSet; each one is read or written
        /// only when the set contains it.
        /// </summary>
        private const long MacAddressParameterId = 257L;
        private const long EnableBootPParameterId = 544L;
        private const long StoreIPParameterId = 545L;

        public EthernetIPTargetBootPCtrl():base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// All three handlers skip InvokeOnSettingsChanged while LoadParameter runs, so values it
        /// assigns are not reported as user edits.
        /// </summary>
        private void _macAddressCtrl_FieldChangedEvent(object sender, FieldChangedEventArgs e)
        {
            if (!_bReloadActive)
            {
                InvokeOnSettingsChanged(sender, e);
            }
        }

        private void _ckBootP_CheckedChanged(object sender, EventArgs e)
        {
            // The panel follows the checkbox even during a reload, so loaded state and enablement
            // stay in step.
            _pnBootP.Enabled = _ckBootP.Checked;

            if (!_bReloadActive)
            {
                InvokeOnSettingsChanged(sender, e);
            }
        }

        private void _ckStoreIP_CheckedChanged(object sender, EventArgs e)
        {
            if (!_bReloadActive)
            {
                InvokeOnSettingsChanged(sender, e);
            }
        }

        #region IControlGroup Members

        public void SaveParameter(DeviceObject.IConnector con)
        {
            if (con.HostParameterSet.Contains(MacAddressParameterId))
            {
                byte[] addressBytes = _macAddressCtrl.GetAddressBytes();
                ((IDataElement)con.HostParameterSet.GetParameter(MacAddressParameterId)).Value = CIPHelper.ConvertArrayToString(addressBytes);
            }

            if (con.HostParameterSet.Contains(EnableBootPParameterId))
            {
                ((IDataElement)con.HostParameterSet.GetParameter(EnableBootPParameterId)).Value = _ckBootP.Checked ? "TRUE" : "FALSE";
            }

            if (con.HostParameterSet.Contains(StoreIPParameterId))
            {
                ((IDataElement)con.HostParameterSet.GetParameter(StoreIPParameterId)).Value = _ckStoreIP.Checked ? "TRUE" : "FALSE";
            }
        }

        public void LoadParameter(DeviceObject.IConnector con)
        {
            // Set before any control is touched and cleared at the end, so that the CheckedChanged
            // and FieldChanged handlers stay silent.
            _bReloadActive = true;

            string strParam;

            if (con.HostParameterSet.Contains(MacAddressParameterId))
            {
                strParam = ((IDataElement)con.HostParameterSet.GetParameter(MacAddressParameterId)).Value;
                // A null or empty value leaves the MAC control as it was.
                if (strParam != null && strParam != string.Empty)
                {
                    byte[] address = CIPHelper.ConvertStringToArray(strParam, 6);
                    // If conversion does not give exactly 6 bytes, every field is set to zero
                    // instead.
                    if (address != null && address.Length == 6)
                    {
                        for (int i = 0; i <= 5; i++)
                        {
                            _macAddressCtrl.SetValue(i, address[i]);
                        }
                    }
                    else
                    {
                        address = new byte[6];
                        for (int i = 0; i <= 5; i++)
                        {
                            _macAddressCtrl.SetValue(i, address[i]);
                        }
                    }
                }
            }

            if (con.HostParameterSet.Contains(EnableBootPParameterId))
            {
                strParam = ((IDataElement)con.HostParameterSet.GetParameter(EnableBootPParameterId)).Value;
                if (strParam != null && strParam != string.Empty)
                {
                    // Any value other than "true" in any casing unchecks the box.
                    _ckBootP.Checked = strParam.ToLowerInvariant() == "true";
                }
                
                // Set explicitly because CheckedChanged fires only when Checked actually changes,
                // e.g. when a loaded "FALSE" meets an already unchecked box.
                _pnBootP.Enabled = _ckBootP.Checked;
            }
            else
            {
                // Without the parameter, SaveParameter would not write it, so its controls are
                // disabled.
                _pnBootP.Enabled = false;
                _ckBootP.Enabled = false;
            }

            if (con.HostParameterSet.Contains(StoreIPParameterId))
            {
                strParam = ((IDataElement)con.HostParameterSet.GetParameter(StoreIPParameterId)).Value;
                if (strParam != null && strParam != string.Empty)
                {
                    _ckStoreIP.Checked = strParam.ToLowerInvariant() == "true";
                }
            }
            else
            {
                // Disabled for the same reason: SaveParameter would skip the absent parameter.
                _ckStoreIP.Enabled = false;
            }

            _bReloadActive = false;
        }

        #endregion
    }
}
