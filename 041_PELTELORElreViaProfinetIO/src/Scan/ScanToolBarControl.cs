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
		private MenuController _controller;
		private readonly ToolStrip _toolStrip = new ToolStrip();
		private readonly ToolStripButton _setIP = new ToolStripButton("Set IP Address");
		private readonly ToolStripButton _nominate = new ToolStripButton("Set Station Name");
		private readonly ToolStripButton _assignOnline = new ToolStripButton("Assign Online");
		private readonly ToolStripButton _assignConfigured = new ToolStripButton("Assign Configured");
		private readonly ToolStripButton _reset = new ToolStripButton("Reset to Factory Defaults");
		private readonly ToolStripButton _getIM = new ToolStripButton("I&&M Data");
		private readonly ToolStripButton _signal = new ToolStripButton("Signal");
		private readonly ToolStripButton _unnamedOnly = new ToolStripButton("Show Unnamed Only");
		private readonly Label _info = new Label();

		public ScanToolBarControl()
		{
			_signal.CheckOnClick = true;
			_unnamedOnly.CheckOnClick = true;
			_toolStrip.Items.AddRange(new ToolStripItem[] { _setIP, _nominate, _assignOnline, _assignConfigured, _reset, _getIM, _signal, _unnamedOnly });
			_toolStrip.Dock = DockStyle.Top;
			_info.Dock = DockStyle.Fill;
			Controls.Add(_info);
			Controls.Add(_toolStrip);
			Height = 80;
			Dock = DockStyle.Top;
			_setIP.Click += delegate { _controller.SetIP(); };
			_nominate.Click += delegate { _controller.Nominate(); };
			_assignOnline.Click += delegate { _controller.AssignOnline(); };
			_assignConfigured.Click += delegate { _controller.AssignConfigured(); };
			_reset.Click += delegate { _controller.ResetToFactoryDefaults(); };
			_getIM.Click += delegate { _controller.GetIMData(); };
			_signal.Click += delegate { _controller.Signal(_signal.Checked); };
			_unnamedOnly.Click += delegate
			{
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
			_unnamedOnly.Enabled = !_controller.IsExecutingCommand;
		}

		internal void SetInfoText(string stText)
		{
			_info.Text = stText;
		}

		internal void StartSignal(PNScanInfo station)
		{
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
