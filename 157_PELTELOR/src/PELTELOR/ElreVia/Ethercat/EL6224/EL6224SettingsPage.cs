/*
 * Edits the IO-Link identification parameter of one EL6224 connector through two check boxes and a
 * cycle-time spinner. Reload copies the VendorID, DeviceID and CycleTime sub-elements from the
 * frame's connector into the controls, and Save writes them back when committing. While Reload
 * runs, a flag stops the control events from reporting a project change; outside it, every edit
 * calls SetProjectChange. A ParameterChanged event from the frame only marks the page stale, and
 * the next Paint performs the reload.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.Ethercat.EL6224
{
    [AssociatedOnlineHelpTopic("EtherCAT_IOLink_Terminal_EL6224.chm::/EL6224_settings.htm")]
    public partial class EL6224SettingsPage : UserControl, IEditorPage, IEditorPageAppearance
    {
        private EL6224ConnectorEditor _editor;
        private IConnectorEditorFrame _ParentFrame;
        /// <summary>
        /// Selects which connector of the frame this page edits; every GetConnector call passes it.
        /// </summary>
        private int _ConnectorId = 0;
        /// <summary>
        /// Set by ParameterChanged and cleared by the next Paint, which then reloads, so the reload
        /// waits until the page is actually drawn.
        /// </summary>
        private bool _bReload = false;
        /// <summary>
        /// True only while Reload writes into the controls, so the change events it triggers do not
        /// reach SetProjectChange.
        /// </summary>
        private bool _bReloadActive = false;

        public EL6224SettingsPage()
        {
            InitializeComponent();
        }

        #region IEditorPage Members

        public string PageIdentifier
        {
            get { return "EL6224SettingsPage"; }
        }

        public System.Drawing.Icon Icon
        {
            get { return null; }
        }

        public string PageName
        {
            get { return Strings.EL6224SettingsPageName; }
        }

        public Control Control
        {
            get { return this; }
        }
        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return _ParentFrame; }
            set 
            {
                // Passing null detaches the page from the current frame's ParameterChanged event.
                if (value == null && _ParentFrame != null)
                {
                    _ParentFrame.ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
                }
                else
                {
                    // Unsubscribing from the previous frame first keeps one handler attached when
                    // the frame is replaced; a new delegate instance removes the old one because
                    // delegates compare equal by target and method.
                    if (_ParentFrame != null)
                    {
                        _ParentFrame.ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
                    }
                    _ParentFrame = value;
                    _ParentFrame.ParameterChanged += new ParameterChangedEventHandler(_ehParameterChanged);
                }
            }
        }

        public int ConnectorId
        {
            get { return _ConnectorId; }
            set { _ConnectorId = value; }
        }

        internal EL6224ConnectorEditor Editor
        {
            get { return _editor; }
            set { _editor = value; }
        }

        public void Reload()
        {
            try
            {
                _bReloadActive = true;
                // Range and step are reset before loading so that a minimum raised by an earlier
                // reload cannot reject the stored value; the maximum is 537.600.
                _numCycleTime.Minimum = new decimal(0);
                _numCycleTime.Maximum = new decimal(537600, 0, 0, false, 3);
                _numCycleTime.Increment = new decimal(0.1);
               

                // Passes false here, unlike Save and SetProjectChange, which pass true.
                IConnector con = this.ConnectorEditorFrame.GetConnector(this.ConnectorId, false);
                if (con.HostParameterSet.Contains(EL6224Constants.IOLinkIdentParamID))
                {
                    string sValue;
                    IParameter par = con.HostParameterSet.GetParameter(EL6224Constants.IOLinkIdentParamID);
                    if (par.SubElements.Contains("VendorID"))
                    {
                        sValue = par.SubElements["VendorID"].Value;
                        if (!string.IsNullOrEmpty(sValue))
                        {
                            int iVendor;
                            // A non-numeric value leaves iVendor at 0, so the box is unchecked; an
                            // empty value leaves the box as it was.
                            int.TryParse(sValue, out iVendor);
                            if (iVendor != 0)
                            {
                                _ckbCheckVendor.Checked = true;
                            }
                            else
                            {
                                _ckbCheckVendor.Checked = false;
                            }
                        }
                    }
                    if (par.SubElements.Contains("DeviceID"))
                    {
                        sValue = par.SubElements["DeviceID"].Value;
                        if (!string.IsNullOrEmpty(sValue))
                        {
                            int iDevice;
                            // Same rule as VendorID: nonzero checks the box, zero or unparsable
                            // text unchecks it.
                            int.TryParse(sValue, out iDevice);
                            if (iDevice != 0)
                            {
                                _ckbDeviceID.Checked = true;
                            }
                            else
                            {
                                _ckbDeviceID.Checked = false;
                            }
                        }
                    }
                    if (par.SubElements.Contains("CycleTime"))
                    {
                        sValue = par.SubElements["CycleTime"].Value;
                        if (!string.IsNullOrEmpty(sValue))
                        {
                            int iValue;
                            int.TryParse(sValue, out iValue);
                            // The stored value is divided by 1000 for display, so "2300" shows as
                            // 2.3. Setting Value fires _numCycleTime_ValueChanged, which snaps it
                            // through the byte encoding, while _bReloadActive suppresses its
                            // project-change call. A value outside the spinner's range throws, and
                            // the empty catch ends the reload at that point.
                            _numCycleTime.Value = (decimal)iValue / 1000;
                        }
                        sValue = par.SubElements["CycleTime"].DefaultValue;
                        if (!string.IsNullOrEmpty(sValue))
                        {
                            int iValue;
                            int.TryParse(sValue, out iValue);
                            // The element's default becomes the lower bound, so a default of
                            // "1000" forbids anything below 1.0; raising Minimum above the current
                            // value moves the value up to it.
                            _numCycleTime.Minimum = ((decimal)iValue / 1000);
                        }
                    }
                }

            }
            catch
            {
            }
            finally
            {
                // Cleared in finally so an exception during loading cannot leave change
                // notifications suppressed.
                _bReloadActive = false;
            }
        }

        public void Save(bool bCommit)
        {
            // Nothing is written unless the caller commits.
            if (bCommit)
            {

                IConnector con = this.ConnectorEditorFrame.GetConnector(this.ConnectorId, true);

                if (con != null && con.HostParameterSet.Contains(EL6224Constants.IOLinkIdentParamID))
                {
                    IParameter par = con.HostParameterSet.GetParameter(EL6224Constants.IOLinkIdentParamID);
                    if (par.SubElements.Contains("VendorID"))
                    {
                        IDataElement idEleVendor = par.SubElements["VendorID"];
                        if (_ckbCheckVendor.Checked)
                        {
                            // Checked copies the element's default into Value; unchecked stores
                            // "0", which Reload reads back as unchecked.
                            idEleVendor.Value = idEleVendor.DefaultValue;
                        }
                        else
                        {
                            idEleVendor.Value = "0";
                        }
                    }
                    if (par.SubElements.Contains("DeviceID"))
                    {
                        IDataElement idEleDevice = par.SubElements["DeviceID"];
                        if (_ckbDeviceID.Checked)
                        {
                            idEleDevice.Value = idEleDevice.DefaultValue;
                        }
                        else
                        {
                            idEleDevice.Value = "0";
                        }
                    }
                    if (par.SubElements.Contains("CycleTime"))
                    {
                        IDataElement idEleCycle = par.SubElements["CycleTime"];
                        // Inverse of the Reload conversion: 2.3 becomes "2300". The int cast
                        // truncates anything beyond three decimals.
                        int iValue = (int)(this._numCycleTime.Value * 1000);
                        idEleCycle.Value = iValue.ToString();
                    }
                }
            }
        }
        #endregion

        #region CheckControls event handlers
        private void _numCycleTime_ValueChanged(object sender, EventArgs e)
        {
            // Replaces the value with what survives conversion to the byte form and back.
            // Assigning it raises ValueChanged again only if it differs, and that second pass
            // finds the value already converted, so the recursion stops.
            byte b = EL6224Helper.ConvertCycleTimeToByte(this._numCycleTime.Value);
            _numCycleTime.Value  = EL6224Helper.ConvertByteToCycleTime(b);

            //set increment valu to next possible step
            if (_numCycleTime.Value >= new decimal(1344,0,0,false,1))
            {
                // The step grows with the value: 6.4 from 134.4 up, 1.6 from 32.0, 0.4 from 6.4
                // and 0.1 below, so at 40.0 each click moves by 1.6.
                _numCycleTime.Increment  = new decimal(64, 0, 0, false, 1);
            }
            else if (_numCycleTime.Value >= new decimal(320, 0, 0, false, 1))
            {
                _numCycleTime.Increment = new decimal(16, 0, 0, false, 1);
            }
            else if (_numCycleTime.Value >= new decimal(64, 0, 0, false, 1))
            {
                _numCycleTime.Increment = new decimal(4, 0, 0, false, 1);
            }
            else
            {
                _numCycleTime.Increment = new decimal(1, 0, 0, false, 1);
            }
            this.SetProjectChange();
        }

        private void _ckbCheckVendor_CheckedChanged(object sender, EventArgs e)
        {
            this.SetProjectChange();
        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            this.SetProjectChange();
        }


        /// <summary>
        /// Reports an edit by requesting the connector with the true flag, the same request Save
        /// makes before writing; the returned connector is not used.
        /// </summary>
        private void SetProjectChange()
        {
            if (_bReloadActive)
            {
                return;
            }
            this.ConnectorEditorFrame.GetConnector(this.ConnectorId, true);
        }
        #endregion

        private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            // Only marks the page stale; the reload itself waits for the next Paint.
            _bReload = true;
        }

        private void EL6224SettingsPage_Paint(object sender, PaintEventArgs e)
        {
            if (_bReload)
            {
                // Cleared before Reload so a ParameterChanged raised during the reload schedules
                // another one instead of being lost.
                _bReload = false;
                Reload();
            }
        }
    }
}
