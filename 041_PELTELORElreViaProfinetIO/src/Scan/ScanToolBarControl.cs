/*
 * Wires a row of PROFINET service buttons and two toggle check boxes to a MenuController. Each
 * click calls the matching controller method, and UpdateButtons copies the controller's enable
 * flags onto the buttons. The click handlers use _controller directly, so Controller must be set
 * before the user can click. StartSignal and StopSignal set the signal toggle's look from outside.
 * The unnamed-only toggle stores its state on the controller and then rescans through the
 * controller's DialogService.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.ProfinetIO.Online;

namespace PELTELOR.ElreVia.ProfinetIO.Scan
{
	/// <summary>
	/// The PROFINET tool bar of the scan dialog: the services of its MenuController on the selected
	/// stations (set IP addresses, assign, name, reset, I&amp;M data, signal), a filter for unnamed stations
	/// and a line about the first selected station. Each button is enabled as the controller says.
	/// </summary>
	internal class ScanToolBarControl : UserControl
	{
		/// <summary>
		/// Set only through Controller; UpdateButtons and RefreshDisplayedData do nothing while it
		/// is null.
		/// </summary>
		private MenuController _controller;
		private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel();
		private readonly Button _setIP = new Button { Text = "Set IP Address", AutoSize = true };
		private readonly Button _nominate = new Button { Text = "Set Station Name", AutoSize = true };
		private readonly Button _assignOnline = new Button { Text = "Assign Online", AutoSize = true };
		private readonly Button _assignConfigured = new Button { Text = "Assign Configured", AutoSize = true };
		private readonly Button _reset = new Button { Text = "Reset to Factory Defaults", AutoSize = true };
		private readonly Button _getIM = new Button { Text = "I&&M Data", AutoSize = true };
		private readonly CheckBox _signal = new CheckBox { Text = "Signal", Appearance = Appearance.Button, AutoSize = true };
		private readonly CheckBox _unnamedOnly = new CheckBox { Text = "Show Unnamed Only", Appearance = Appearance.Button, AutoSize = true };
		private readonly Label _info = new Label();

		public ScanToolBarControl()
		{
			// The flow panel shows the buttons in this order, wrapping to new rows when the
			// control is narrow.
			_buttons.Controls.AddRange(new Control[] { _setIP, _nominate, _assignOnline, _assignConfigured, _reset, _getIM, _signal, _unnamedOnly });
			_buttons.Dock = DockStyle.Top;
			_buttons.AutoSize = true;
			_info.Dock = DockStyle.Top;
			_info.AutoSize = true;
			// Adding _info before _buttons puts the buttons above the info line, since WinForms
			// docks the last-added control first.
			Controls.Add(_info);
			Controls.Add(_buttons);
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			_setIP.Click += delegate { _controller.SetIP(); };
			_nominate.Click += delegate { _controller.Nominate(); };
			_assignOnline.Click += delegate { _controller.AssignOnline(); };
			_assignConfigured.Click += delegate { _controller.AssignConfigured(); };
			_reset.Click += delegate { _controller.ResetToFactoryDefaults(); };
			_getIM.Click += delegate { _controller.GetIMData(); };
			// A CheckBox flips Checked before it raises Click, so the controller gets the new
			// state: true to start signalling, false to stop.
			_signal.Click += delegate { _controller.Signal(_signal.Checked); };
			_unnamedOnly.Click += delegate
			{
				// Checked is already the new state here, and the rescan that follows applies the
				// filter to the list at once.
				_controller.ShowUnnnamedOnly = _unnamedOnly.Checked;
				RefreshDisplayedData();
			};
		}

		internal MenuController Controller
		{
			get { return _controller; }
			set { _controller = value; }
		}

		internal void UpdateButtons()
		{
			if (_controller == null)
				return;
			_setIP.Enabled = _controller.IsSetIPEnabled;
			_nominate.Enabled = _controller.IsNominateEnabled;
			_assignOnline.Enabled = _controller.IsAssignOnlineEnabled;
			_assignConfigured.Enabled = _controller.IsAssignConfiguredEnabled;
			_reset.Enabled = _controller.IsResetEnabled;
			_getIM.Enabled = _controller.IsGetIMButtonEnabled;
			_signal.Enabled = _controller.IsSignalEnabled;
			// Unlike the service buttons, the filter is locked only while a command runs, whatever
			// the selection.
			_unnamedOnly.Enabled = !_controller.IsExecutingCommand;
		}

		internal void SetInfoText(string stText)
		{
			_info.Text = stText;
		}

		internal void StartSignal(PNScanInfo station)
		{
			// Setting Checked in code raises CheckedChanged but no Click, so this does not call
			// the controller's Signal again; station must not be null.
			_signal.Checked = true;
			_signal.Text = "Signal: " + station.StationName;
		}

		internal void StopSignal()
		{
			_signal.Checked = false;
			_signal.Text = "Signal";
		}

		/// <summary>Scans again, so the list shows the stations as they are now and as the filter lets through.</summary>
		internal void RefreshDisplayedData()
		{
			if (_controller != null && _controller.DialogService != null)
				_controller.DialogService.Scan();
		}
	}
}
