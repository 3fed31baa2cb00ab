/*
 * An editor page that binds one connector's settings to the designer controls and can show its
 * live status. register must run first: it creates the UpdateHandler over the shared configModel,
 * limits the spinners from the connector's host parameters, then attaches the model to the binding
 * source. Reload and Save forward to that handler, and unregister disposes it and stops any
 * watchpoint monitor.
 */
namespace PELTELOR.ElreVia.DeviceEditorModbusTCPSlave.EditorPages
{
	using System.Drawing;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.OnlineHelp;
	using PELTELOR.ElreVia.DeviceEditor;
	using PELTELOR.ElreVia.DeviceEditor.Util;
	using PELTELOR.ElreVia.DeviceObject;

	[AssociatedOnlineHelpTopic("core.DeviceEditorModbusTCPSlave.editor.chm::/ModbusTCP.htm")]
	public partial class ConfigPage : UserControl, IEditorPage, IEditorPageAppearance
	{
		UpdateHandler updateHandler;
		WatchpointMonitor watchpointMonitor;
		ModbusTCPSlaveEditor editor;
		/// <summary>
		/// The update handler, the binding source and the timeout checkbox handler all share this
		/// one object, so their edits meet in it.
		/// </summary>
		ModbusTCPSlaveModel configModel = new ModbusTCPSlaveModel();
		ModbusTCPSlaveStatusModel statusModel = new ModbusTCPSlaveStatusModel();
		bool onlineStatusScreenEnabled;

		public ConfigPage()
		{
			InitializeComponent();
		}

		public string PageIdentifier
		{
			get { return "ModbusTCPSlaveConfigPage"; }
		}

		public string PageName
		{
			get { return Strings.ConfigPageName; }
		}

		public Icon Icon
		{
			get { return null; }
		}

		public Control Control
		{
			get { return this; }
		}

		internal void register(ModbusTCPSlaveEditor modbusTCPSlaveEditor)
		{
			((System.ComponentModel.ISupportInitialize)this.modbusTCPSlaveModelBindingSource).BeginInit();

			editor = modbusTCPSlaveEditor;

			// Reload fills configModel before the visibility flags below are read from it.
			updateHandler = new UpdateHandler(editor, configModel);
			updateHandler.Reload();

			var con = editor.ConnectorEditorFrame.GetConnector(editor.ConnectorId, false);

			// This must come before the OnlineStatusScreenEnabled check, which it sets. It must
			// also come before the data source is attached, so bound values reach spinners that
			// already have their final limits.
			ConfigureComponents(con);

			this.ioScanner.Visible = configModel.IOScannerVisible;
			this.IPMasterAddress.Visible = configModel.IPMasterVisible;
			this.iPMasterAddressLabel.Visible = configModel.IPMasterVisible;

			this.modbusTCPSlaveModelBindingSource.DataSource = configModel;
			((System.ComponentModel.ISupportInitialize)this.modbusTCPSlaveModelBindingSource).EndInit();
			// Mono's ErrorProvider doesn't read the model's IDataErrorInfo through its DataSource: the unit ID's error is shown here.
			this.unitIDTextBox.TextChanged += (sender, e) => errorProvider.SetError(unitIDTextBox, ((System.ComponentModel.IDataErrorInfo)configModel)["UnitID"]);

			statusPanel.Visible = false;

			if (OnlineStatusScreenEnabled)
			{
				((System.ComponentModel.ISupportInitialize)this.modbusTCPSlaveStatusModelBindingSource).BeginInit();
				statusModel.LoadData(con);

				this.IOScannerStatusCheckBox.Visible = statusModel.IOScannerVisible;
				this.ipMasterStatus.Visible = statusModel.IPMasterVisible;
				this.IPMasterStatusLabel.Visible = statusModel.IPMasterVisible;

				this.modbusTCPSlaveStatusModelBindingSource.DataSource = statusModel;
				((System.ComponentModel.ISupportInitialize)this.modbusTCPSlaveStatusModelBindingSource).EndInit();

				var device = con.GetDeviceObject();

				watchpointMonitor = new WatchpointMonitor(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid);
				watchpointMonitor.StartMonitoring += delegate
				{
					statusModel.CreateWatchpoints(con);
					// Watchpoints exist before the panel is shown; on stop, the panel is hidden
					// before they are removed.
					statusPanel.Visible = true;
				};

				watchpointMonitor.StopMonitoring += delegate
				{
					statusPanel.Visible = false;
					statusModel.RemoveWatchpoints();
				};

				watchpointMonitor.Start();
			}
		}

		internal void unregister(ModbusTCPSlaveEditor modbusTCPSlaveEditor)
		{
			updateHandler.Dispose();

			// A monitor is created only when register saw this flag set, so the null check guards
			// against a missing monitor.
			if (OnlineStatusScreenEnabled && watchpointMonitor != null)
			{
				watchpointMonitor.Stop();
			}
		}

		public void Reload()
		{
			updateHandler.Reload();
		}

		public void Save(bool bCommit)
		{
			updateHandler.Save(bCommit);
		}

		public void ConfigureComponents(IConnector con)
		{
			IParameterSet hostParameter = con.HostParameterSet;
			ParameterSetAdapter paramAdapter = new ParameterSetAdapter(hostParameter as IParameterSet2);

			// When host parameter 0 exists, it gives the timeout spinner whole-number limits and a
			// step of 500. Otherwise the designer limits stay.
			RangeParameter<uint> range = paramAdapter.readRange<uint>(0L);
			if (range.Exists)
			{
				this.timeOut.DecimalPlaces = 0;

				this.timeOut.Increment = 500;
				this.timeOut.Minimum = range.Minimum;
				this.timeOut.Maximum = range.Maximum;
			}

			// Only checking the box pushes the spinner's current value into the model; unchecking
			// does not touch the model.
			enableTimeOut.CheckedChanged += delegate
			{
				if (enableTimeOut.Checked)
				{
					configModel.UpdateTimeOut((uint)timeOut.Value);
				}
			};

			// Assembly sizes are capped at 1000, or at 4096 when the connector's config version
			// reaches the threshold below.
			ushort maxAssemblySize = 1000;
			if (ModbusTCPSlaveModel.GetConfigVersion(con) >= 50659584u)
			{
				maxAssemblySize = 4096;
			}
			RangeParameter<ushort> inputRange = paramAdapter.readRange<ushort>(3L);
			if (inputRange.Exists)
			{
				// The maximum is clipped to the cap and the minimum to that maximum. For example,
				// a range of 10..5000 with a cap of 1000 gives 10..1000, and 2000..5000 gives
				// 1000..1000.
				ushort maxInput = inputRange.Maximum <= maxAssemblySize ? inputRange.Maximum : maxAssemblySize;
				ushort minInput = inputRange.Minimum <= maxInput ? inputRange.Minimum : maxInput;

				this.inputAssemblySize.Minimum = minInput;
				this.inputAssemblySize.Maximum = maxInput;
			}

			RangeParameter<ushort> outputRange = paramAdapter.readRange<ushort>(4L);
			if (outputRange.Exists)
			{
				ushort maxOutput = outputRange.Maximum <= maxAssemblySize ? outputRange.Maximum : maxAssemblySize;
				ushort minOutput = outputRange.Minimum <= maxOutput ? outputRange.Minimum : maxOutput;

				this.outputAssemblySize.Minimum = minOutput;
				this.outputAssemblySize.Maximum = maxOutput;
			}

			// Parameter 200 decides whether register builds the online status screen.
			BooleanParameter param = paramAdapter.readBool(200L);
			OnlineStatusScreenEnabled = param.BooleanValue;
		}

		public bool OnlineStatusScreenEnabled
		{
			set { onlineStatusScreenEnabled = value; }
			get { return onlineStatusScreenEnabled; }
		}
	}
}
