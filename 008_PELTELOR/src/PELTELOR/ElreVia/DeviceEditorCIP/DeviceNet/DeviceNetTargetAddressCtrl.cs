/*
 * Edits a DeviceNet target connection: node ID, a UCMM check box, a three-entry message group list
 * and a fragmentation timeout, held in host parameters 256, 261, 262 and 263 of an IConnector.
 * LoadParameter fills the controls from whichever of those parameters exist, with a reload flag
 * that keeps those assignments from being reported as user edits. SaveParameter writes each
 * control back only when its parameter exists. The message group list is enabled only while the
 * UCMM box is checked, and every user edit is passed on through InvokeOnSettingsChanged.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditorCIP.Ctrl;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet
{
    public partial class DeviceNetTargetAddressCtrl : ControlGroupBase, IControlGroup
    {
        /// <summary>
        /// Set for the whole of LoadParameter so the change handlers skip InvokeOnSettingsChanged
        /// while stored values are applied.
        /// </summary>
        private bool _bReloadActive = false;

        public DeviceNetTargetAddressCtrl()
        {
            InitializeComponent();
        }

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

            // The check box is stored as the text "TRUE" or "FALSE".
            if (con.HostParameterSet.Contains(261))
            {
                IParameter ipAddr = con.HostParameterSet.GetParameter(261);
                if (ipAddr != null)
                {
                    ipAddr.Value = _chkUCMM.Checked ? "TRUE" : "FALSE";
                }
            }

            // With no list entry selected, parameter 262 is not written and keeps its old value;
            // it is written whether or not the list is enabled.
            if (_cmbMessageGroup.SelectedItem != null && con.HostParameterSet.Contains(262))
            {
                IParameter ipAddr = con.HostParameterSet.GetParameter(262);
                if (ipAddr != null)
                {
                    int val = 0;
                    // List position maps to the stored group: 0 to 0, 1 to 1, and 2 to 3, so the
                    // third entry saves "3".
                    switch (_cmbMessageGroup.SelectedIndex)
                    {
                        case 0:
                            val = 0;
                            break;
                        case 1:
                            val = 1;
                            break;
                        case 2:
                            val = 3;
                            break;
                        default:
                            val = 3;
                            break;
                    }
                    ipAddr.Value = val.ToString();
                }
            }

            if (con.HostParameterSet.Contains(263))
            {
                IParameter ipAddr = con.HostParameterSet.GetParameter(263);
                if (ipAddr != null)
                {
                    ipAddr.Value = _numFragTimeout.Value.ToString();
                }
            }
        }

        public void LoadParameter(IConnector con)
        {
            _bReloadActive = true;
            if (con != null)
            {
                if (con.HostParameterSet.Contains(256))
                {
                    IParameter ipAddr = con.HostParameterSet.GetParameter(256);
                    if (ipAddr != null)
                    {
                        try
                        {
                            // TryParse writes 0 on failure, replacing this 1; text such as "100"
                            // is above the spinner maximum of 63, so the setter throws and the
                            // catch loads 1.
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

                if (con.HostParameterSet.Contains(261))
                {
                    IParameter ipAddr = con.HostParameterSet.GetParameter(261);
                    if (ipAddr != null)
                    {
                        // The match ignores case, so "TRUE", "true" and "True" all check the box
                        // and any other text clears it.
                        _chkUCMM.Checked = ipAddr.Value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                        // Setting Checked to the value it already has raises no CheckedChanged, so
                        // the list's enabled state is set here as well.
                        _cmbMessageGroup.Enabled = _chkUCMM.Checked;
                    }
                }

                if (con.HostParameterSet.Contains(262))
                {
                    IParameter ipAddr = con.HostParameterSet.GetParameter(262);
                    if (ipAddr != null)
                    {
                        try
                        {
                            // This reverses the save mapping: stored 3 selects the third entry,
                            // and any other number such as 2 or 7 also selects it.
                            int group = byte.Parse(ipAddr.Value);
                            switch (group)
                            {
                                case 0:
                                    _cmbMessageGroup.SelectedIndex = 0;
                                    break;
                                case 1:
                                    _cmbMessageGroup.SelectedIndex = 1;
                                    break;
                                case 3:
                                    _cmbMessageGroup.SelectedIndex = 2;
                                    break;
                                default:
                                    _cmbMessageGroup.SelectedIndex = 2;
                                    break;
                            }
                        }
                        catch
                        {
                            // Text that is not a byte, such as "abc" or "300", also selects the
                            // third entry.
                            _cmbMessageGroup.SelectedIndex = 2;
                        }
                    }
                }

                if (con.HostParameterSet.Contains(263))
                {
                    IParameter ipAddr = con.HostParameterSet.GetParameter(263);
                    if (ipAddr != null)
                    {
                        ushort timeout = 1600; // Default...
                        // Text that does not parse as a ushort, such as "abc", or a value outside
                        // the control's range, loads as 1600.
                        if (ushort.TryParse(ipAddr.Value, out timeout) == true
                            && timeout >= _numFragTimeout.Minimum && timeout <= _numFragTimeout.Maximum)
                        {
                            // The range check above keeps this assignment from throwing.
                            _numFragTimeout.Value = timeout;
                        }
                        else
                        {
                            _numFragTimeout.Value = 1600;
                        }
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

        /// <summary>
        /// The list's enabled state follows the check box even during a reload; only the
        /// notification is held back.
        /// </summary>
        private void _chkUCMM_CheckedChanged(object sender, EventArgs e)
        {
            _cmbMessageGroup.Enabled = _chkUCMM.Checked;
            if (_bReloadActive == false)
            {
                InvokeOnSettingsChanged(sender, e);
            }
        }

        private void _cmbMessageGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bReloadActive == false)
            {
                InvokeOnSettingsChanged(sender, e);
            }
        }

        private void _numFragTimeout_ValueChanged(object sender, EventArgs e)
        {
            if (_bReloadActive == false)
            {
                InvokeOnSettingsChanged(sender, e);
            }
        }
    }
}
