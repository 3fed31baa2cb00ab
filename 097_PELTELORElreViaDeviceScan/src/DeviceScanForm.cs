/*
 * Hosts a scan control in a dialog that reads the devices below a root device and lets the user
 * copy them into the project or view differences. Callers set RootDevice, ScanFactory, ExplicitCon
 * and Type first. The Shown handler passes these to the control and runs the first scan, and
 * ExecuteScanNonInteractive does the same without showing the dialog. Every scan, identify or
 * nominate call builds a ScanDeviceFromTarget from the factory and passes the control's online
 * device by reference, storing it back afterwards. Tree selection and paint events refresh the
 * copy button and the selected items, and closing disposes the factory and disconnects.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceScan
{
	[AssociatedOnlineHelpTopicAttribute("core.DeviceScan.Devices.chm::/Scan_devices.htm")]
	public class DeviceScanForm : System.Windows.Forms.Form, IScanDialogService2, IScanDialogService
	{
        /// <summary>
        /// The constructor gives this model to the scan control, replacing the one
        /// InitializeComponent assigned, so ViewModel returns the same object the control works on.
        /// </summary>
        private ScanDialogModel _viewModel = new ScanDialogModel();

		public DeviceScanForm()
		{
			InitializeComponent();

			scanControl1._parametersTree.SelectionChanged += new EventHandler(this._parametersTree_SelectionChanged);
			// Paint also runs the selection handler, so the copy button is recomputed on redraws;
			// _bRepaintActive stops the handler from running again while it is already running.
			scanControl1._parametersTree.Paint += new PaintEventHandler(this._parametersTree_SelectionChanged);
			scanControl1._treeConfiguredDevices.Paint += new PaintEventHandler(this._treeConfiguredDevices_Paint);

            scanControl1.ViewModel = _viewModel;
		}
        public IScanViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

		public IDeviceScannerFactory ScanFactory
		{
			get
			{
				return _factory;
			}
            set
			{
				_factory = value;
			}
		}

		public void NominateDevice(ScannerDeviceItem scanDevice)
		{
			ScanDeviceFromTarget scan = new ScanDeviceFromTarget(_factory);

            IOnlineDevice onlineDevice = scanControl1.OnlineDevice;
            // IdentifyDevice passes true as the first argument where this passes false; the online
            // device may be replaced by the call and is written back so the control keeps the
            // current connection.
            scan.IdentifyNominateDevice(false, _rootdevice, scanDevice, false, ref onlineDevice, _iType);
            scanControl1.OnlineDevice = onlineDevice;
		}

		public void IdentifyDevice(bool identifyOn, ScannerDeviceItem scanDevice)
		{
			ScanDeviceFromTarget scan = new ScanDeviceFromTarget(_factory);

            IOnlineDevice onlineDevice = scanControl1.OnlineDevice;
            scan.IdentifyNominateDevice(true, _rootdevice, scanDevice, identifyOn, ref onlineDevice, _iType);
            scanControl1.OnlineDevice = onlineDevice;
		}

		public void Scan()
		{
			// Copy is re-enabled only after a successful scan; if ScanDevices throws, the finally
			// block restores the scan button and control but leaves copy disabled.
			_btScan.Enabled = false;
			scanControl1.Enabled = false;
			_btCopyProject.Enabled = false;

			try
			{
				Cursor = Cursors.WaitCursor;
				ScanDeviceFromTarget scan = new ScanDeviceFromTarget(_factory);

                IOnlineDevice onlineDevice = scanControl1.OnlineDevice;
                scanControl1.ScannedDevices = scan.ScanDevices(_rootdevice, ref onlineDevice, _iType);
                scanControl1.OnlineDevice = onlineDevice;

				scanControl1.CheckForMultipleDevices();
				scanControl1.RefreshDeviceList();
				_btCopyProject.Enabled = !scanControl1.ConfigIsEqual;
			}
			finally
			{
				_btScan.Enabled = true;
				scanControl1.Enabled = true;
				Cursor = Cursors.Default;
			}
		}

		public IDeviceObject RootDevice
		{
			get 
			{
				return _rootdevice;
			}
            set
			{
				_rootdevice = value;
			}
		}

		public int Type
		{
			get 
			{
				return _iType;
			}
            set
			{
				_iType = value;
			}
		}

		public IExplicitConnector ExplicitCon
		{
			get 
			{
				return _excon;
			}
            set
			{
				_excon =  value;
			}
		}

		public DialogResult ExecuteScanNonInteractive()
		{
            try
			{
				this.Cursor = Cursors.WaitCursor;

                // order as in DeviceScanForm_Shown
                scanControl1.RootDevice = _rootdevice;
                scanControl1.ScanFactory = _factory;
                scanControl1.ExplicitCon = _excon;
                scanControl1.ModuleType = _iType;

                ScanDeviceFromTarget scan = new ScanDeviceFromTarget(_factory);

                IOnlineDevice onlineDevice = scanControl1.OnlineDevice;
				// Unlike the Shown handler, this neither reads the actual device configuration nor
				// checks for multiple devices or refreshes the list.
				scanControl1.ScannedDevices = scan.ScanDevices(_rootdevice, ref onlineDevice, _iType);
                scanControl1.OnlineDevice = onlineDevice;
			}
			catch
			{
				// Any exception yields Cancel, and the finally block still resets the cursor
				// before returning.
				return DialogResult.Cancel;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}

			return DialogResult.OK;
		}

		private void DeviceScanForm_Shown(object sender, EventArgs e)
		{
			// These must be set on the control before scanning, because the control's later calls
			// work from them.
			scanControl1.RootDevice = _rootdevice;
			scanControl1.ScanFactory = _factory;
			scanControl1.ExplicitCon = _excon;
			scanControl1.ModuleType = _iType;

			_btScan.Enabled = false;

            try
            {
                this.Cursor = Cursors.WaitCursor;

                ScanDeviceFromTarget scan = new ScanDeviceFromTarget(_factory);

                IOnlineDevice onlineDevice = scanControl1.OnlineDevice;
                scanControl1.ScannedDevices = scan.ScanDevices(_rootdevice, ref onlineDevice, _iType);
                scanControl1.OnlineDevice = onlineDevice;

                scanControl1.GetActualDeviceConfig();
                scanControl1.CheckForMultipleDevices();
                scanControl1.RefreshDeviceList();
                // Ticking the not-in-project box reruns the selection handler so the copy button
                // and selection follow the filter.
                scanControl1.CheckNotInProject.CheckedChanged += new System.EventHandler(this._parametersTree_SelectionChanged);

                UpdateCopyButton();
            }
            finally
            {
                _btScan.Enabled = true;
                this.Cursor = Cursors.Default;
            }
		}

        private void UpdateCopyButton()
        {
            // In the differences view the buttons become OK and Cancel, and OK is allowed only
            // while configured devices exist.
            if (scanControl1.ShowDifferencesActive)
            {
                _btCopyProject.Text = strings.ButtonTextOK;
                _btClose.Text = strings.ButtonTextCancel;
                _btCopyProject.Enabled = (scanControl1.ConfigDevices.Count > 0);
                _bShowDifferencesActive = true;

                toolTip.SetToolTip(_btCopyProject, string.Empty);
            }
            else
            {
                _btCopyProject.Enabled = !scanControl1.ConfigIsEqual;
                _btClose.Text = strings.ButtonTextClose;

                // With nothing selected, copy works on all scanned devices; otherwise only on the
                // selection.
                if (scanControl1.NumberSelected == 0)
                {
                    _btCopyProject.Text = strings.CopyAllDevices;
                }
                else
                {
                    _btCopyProject.Text = strings.CopyDevices;
                }

                if (!scanControl1.ConfigIsEqual)
                {
                    LList<ScannedDevice> devicesForCopy = null;

                    if (scanControl1.NumberSelected == 0)
                    {
                        devicesForCopy = scanControl1.ScannedDevices;
                    }
                    else
                    {
                        devicesForCopy = scanControl1.GetSelectedDevices();
                    }

                    bool copyPossible = true;

                    foreach (ScannedDevice aDevice in devicesForCopy)
                    {
                        if (aDevice.devsdesc == null)
                        {
                            copyPossible = false;
                        }
                    }

                    // One device without a description blocks copying; with two devices where one
                    // lacks a description, copy stays enabled and the tooltip warns that it will
                    // be skipped.
                    if ((devicesForCopy.Count == 1) && (copyPossible == false))
                    {
                        _btCopyProject.Enabled = false;
                    }
                    else
                    {
                        _btCopyProject.Enabled = true;

                        string toolTipText = string.Empty;
                        // The warning appears only when more than one device is involved or all
                        // devices are used, since a lone blocked device has already disabled the
                        // button.
                        if ((devicesForCopy.Count > 1) || (scanControl1.NumberSelected == 0))
                        {
                            if (copyPossible == false)
                            {
                                toolTipText = "Some device descriptions are missing !\nDevices will be skipped.";
                            }
                        }

                        toolTip.SetToolTip(_btCopyProject, toolTipText);
                    }
                }
            }
        }

		public bool ShowDifferencesActive
		{
			get { return scanControl1.ShowDifferencesActive; }
		}

		public LList<ScannedDevice> Devices
		{
			get
			{
				if (scanControl1.ShowDifferencesActive)
				{
					// Renumbers before returning: with two devices holding two and one
					// sub-devices, the tops get 0 and 1, and the subs get 0, 1 and then 0 again.
					int iTopIndex = 0;
					foreach (ScannedDevice dev in scanControl1.ConfigDevices)
					{
                        dev.iIndex = iTopIndex++;
						int iIndex = 0;
						foreach (ScannedDevice sub in dev.subDevices)
						{
							sub.iIndex = iIndex++;
						}
					}

					return scanControl1.ConfigDevices;
				}
				else
					return scanControl1.Devices;
			}
		}

		private void _btScan_Click(object sender, EventArgs e)
		{
			Scan();
		}

		public LList<ScannedDevice> SelectedDevices
		{
			get
			{
                return scanControl1.SelectedDevices;
			}
		}

		private void _treeConfiguredDevices_Paint(object sender, EventArgs e)
		{
			// Keeps OK enabled only while the differences view still lists configured devices.
			if (scanControl1.ShowDifferencesActive)
				_btCopyProject.Enabled = (scanControl1.ConfigDevices.Count > 0);
		}

		private void _parametersTree_SelectionChanged(object sender, EventArgs e)
		{
			if (_bRepaintActive)
				return;

			try
			{
				_bRepaintActive = true;

				// When the control has left the differences view since the last update, the actual
				// configuration is reread and the list rebuilt before the buttons are reset.
				if (!scanControl1.ShowDifferencesActive && _bShowDifferencesActive)
				{
					scanControl1.GetActualDeviceConfig();
					scanControl1.RefreshDeviceList();
					_bShowDifferencesActive = false;
				}

                UpdateCopyButton();
			}
			finally
			{
				_bRepaintActive = false;
			}
            // Runs only on a non-reentrant call, since the early return skips it; it copies the
            // control's current selection into the view model.
            _viewModel.SelectedScannedDevicesInternal = ScanDialogModel.CreateScannerItemList(scanControl1.GetSelectedDevices());
		}

		private void DeviceScanForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// The factory is disposed here only when it implements IDisposable; the online
			// connection is closed if still open.
			if (_factory is IDisposable)
			{
				IDisposable disposable = _factory as IDisposable;
				disposable.Dispose();
			}

            if (scanControl1.OnlineDevice != null)
            {
                if (scanControl1.OnlineDevice.IsConnected)
                {
                    scanControl1.OnlineDevice.Disconnect();
                }
            }
		}

		protected override void Dispose(bool disposing)
		{
			// A scan without the dialog (the batch command) never closes it: its connection is closed here.
			if (disposing && scanControl1 != null && scanControl1.OnlineDevice != null && scanControl1.OnlineDevice.IsConnected)
				scanControl1.OnlineDevice.Disconnect();
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceScanForm));
			ScanDialogModel scanDialogModel1 = new ScanDialogModel();
			this._btCopyProject = new System.Windows.Forms.Button();
			this._btScan = new System.Windows.Forms.Button();
			this._btClose = new System.Windows.Forms.Button();
			this.scanControl1 = new ScanControl();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// _btCopyProject
			// 
			resources.ApplyResources(this._btCopyProject, "_btCopyProject");
			this._btCopyProject.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btCopyProject.Name = "_btCopyProject";
			this._btCopyProject.UseVisualStyleBackColor = true;
			// 
			// _btScan
			// 
			resources.ApplyResources(this._btScan, "_btScan");
			this._btScan.Name = "_btScan";
			this._btScan.UseVisualStyleBackColor = true;
			this._btScan.Click += new System.EventHandler(this._btScan_Click);
			// 
			// _btClose
			// 
			resources.ApplyResources(this._btClose, "_btClose");
			this._btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btClose.Name = "_btClose";
			this._btClose.UseVisualStyleBackColor = true;
			// 
			// scanControl1
			// 
			resources.ApplyResources(this.scanControl1, "scanControl1");
			this.scanControl1.MultiSelect = true;
			this.scanControl1.Name = "scanControl1";
			this.scanControl1.RootDevice = null;
			this.scanControl1.ViewModel = scanDialogModel1;
			// 
			// DeviceScanForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.scanControl1);
			this.Controls.Add(this._btClose);
			this.Controls.Add(this._btScan);
			this.Controls.Add(this._btCopyProject);
			this.MinimizeBox = false;
			this.Name = "DeviceScanForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DeviceScanForm_FormClosed);
			this.Shown += new System.EventHandler(this.DeviceScanForm_Shown);
			this.ResumeLayout(false);
		}
		
		private IDeviceScannerFactory _factory;

		private IDeviceObject _rootdevice;
		private int _iType;
		private IExplicitConnector _excon;

		/// <summary>
		/// Set while the differences view is active, so the selection handler can tell when the
		/// control leaves that view.
		/// </summary>
		private bool _bShowDifferencesActive = false;
		/// <summary>
		/// Reentrancy guard for the selection handler, which both paint and selection events
		/// invoke.
		/// </summary>
		private bool _bRepaintActive = false;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button _btCopyProject;
		private System.Windows.Forms.Button _btScan;
		private System.Windows.Forms.Button _btClose;
		private ScanControl scanControl1;
		private System.Windows.Forms.ToolTip toolTip;
	}
}
