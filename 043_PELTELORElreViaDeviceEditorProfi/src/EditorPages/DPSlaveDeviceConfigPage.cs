/*
 * Editor page that shows a slave device's configuration, bound to a DPSlaveDeviceConfig model, and
 * for non-modular stations a live status panel bound to a DPSlaveDeviceStatus model. The
 * constructor builds the bindings against an initial config model. register then creates a fresh
 * model, loads it through an UpdateHandler and swaps it into the binding source. For non-modular
 * stations register also loads the status lookup tables and starts a watchpoint monitor whose
 * start and stop events create or remove the status watchpoints and show or hide the panel.
 * Reload, Save and unregister use the UpdateHandler, so register must run before any of them.
 */
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorProfibusSlave.Util;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave.EditorPages
{
	[AssociatedOnlineHelpTopic( "core.DeviceEditorProfibusSlave.Editor.chm::/DP_Slave_Device_Config.htm" )]
	public partial class DPSlaveDeviceConfigPage : UserControl, IEditorPage, IEditorPageAppearance
	{
		#region Fields

		DPSlaveDeviceConfig configModel = new DPSlaveDeviceConfig();
		DPSlaveDeviceStatus statusModel = new DPSlaveDeviceStatus();

		WatchpointMonitor watchpointMonitor;
		UpdateHandler updateHandler;

		#endregion

		#region IEditorPage Members

		public DPSlaveDeviceConfigPage()
		{
			InitializeComponent();
			CreateBinding();
		}

		public void register( IConnectorEditor editor )
		{
			// Stays hidden until monitoring starts; for modular stations no monitor is created, so
			// it remains hidden.
			statusPanel.Visible = false;

			IConnector con = editor.ConnectorEditorFrame.GetConnector( editor.ConnectorId, false );

			(dPSlaveDeviceConfigBindingSource as System.ComponentModel.ISupportInitialize).BeginInit();

			configModel = new DPSlaveDeviceConfig();
			updateHandler = new UpdateHandler( editor, configModel );
			updateHandler.Reload();

			if ( configModel.ModularStation )
			{
				maxInputLenNumericUpDown.Visible = false;
				maxOutputLenNumericUpDown.Visible = false;
				maxInputLenLabel.Visible = false;
				maxOutputLenLabel.Visible = false;				
				// The hidden boxes still take the bound lengths (e.g. 244): under Mono a bound value beyond Maximum throws.
				maxInputLenNumericUpDown.Maximum = maxOutputLenNumericUpDown.Maximum = ushort.MaxValue;
			}
			else
			{
				// Non-modular stations accept only the sizes listed by the model, stepped by the
				// control through its array. RestrictValues runs before the new model is attached,
				// so the bounds already span those sizes when the bound lengths are pushed in.
				maxInputLenNumericUpDown.Increment = 2;
				maxOutputLenNumericUpDown.Increment = 2;
				maxInputLenNumericUpDown.RestrictValues( configModel.InputSizes, configModel.MaxInputLen );
				maxOutputLenNumericUpDown.RestrictValues( configModel.OutputSizes, configModel.MaxOutputLen );
			}

			// The bindings from CreateBinding still point at the constructor's model, so the new
			// one has to be swapped in here.
			dPSlaveDeviceConfigBindingSource.DataSource = configModel;

			(dPSlaveDeviceConfigBindingSource as System.ComponentModel.ISupportInitialize).EndInit();


			if ( !configModel.ModularStation )
			{
				(dPSlaveDeviceStatusBindingSource as System.ComponentModel.ISupportInitialize).BeginInit();

				// The lookup tables must be in place before any watchpoint callback fires, which
				// is why this precedes starting the monitor.
				statusModel.LoadData( con );

				dPSlaveDeviceStatusBindingSource.DataSource = statusModel;

				(dPSlaveDeviceStatusBindingSource as System.ComponentModel.ISupportInitialize).EndInit();

				IDeviceObject deviceObj = con.GetDeviceObject();
				watchpointMonitor = new WatchpointMonitor( ((IObject)deviceObj).MetaObject.ProjectHandle, ((IObject)deviceObj).MetaObject.ObjectGuid);

				// Watchpoints are created before the panel is shown, and on stop the panel is
				// hidden before they are removed. Both handlers capture con from this register
				// call.
				watchpointMonitor.StartMonitoring += (e, v) =>
					{
						statusModel.CreateWatchpoints( con );
						statusPanel.Visible = true;						
					};

				watchpointMonitor.StopMonitoring += (e, v) =>
					{
						statusPanel.Visible = false;
						statusModel.RemoveWatchpoints();
					};

				watchpointMonitor.Start();
			}
		}

		private void CreateBinding()
		{
			((System.ComponentModel.ISupportInitialize)(this.dPSlaveDeviceConfigBindingSource)).BeginInit();

			bool formattingEnabled = true;
			// OnPropertyChanged writes each edit to the model at once instead of waiting for the
			// control to lose focus.
			addressNumericUpDown.DataBindings.Add( new Binding( "Value",
			dPSlaveDeviceConfigBindingSource, "Address", formattingEnabled,
			DataSourceUpdateMode.OnPropertyChanged ) );

			maxInputLenNumericUpDown.DataBindings.Add( new Binding( "Value",
			dPSlaveDeviceConfigBindingSource, "MaxInputLen", formattingEnabled,
			DataSourceUpdateMode.OnPropertyChanged ) );
			
			maxOutputLenNumericUpDown.DataBindings.Add( new Binding( "Value",
			dPSlaveDeviceConfigBindingSource, "MaxOutputLen", formattingEnabled,
			DataSourceUpdateMode.OnPropertyChanged ) );

			// The item list is itself bound to SupportedBaudrates; DisplayMember and ValueMember
			// make the combo box show each entry's VisibleName while SelectedValue exchanges the
			// entry's Value with the model's Baudrate.
			baudrateComboBox.DataBindings.Add( new Binding( "DataSource",
			dPSlaveDeviceConfigBindingSource, "SupportedBaudrates", true,
			DataSourceUpdateMode.OnPropertyChanged ) );
			baudrateComboBox.DisplayMember = "VisibleName";
			baudrateComboBox.ValueMember = "Value";

			baudrateComboBox.DataBindings.Add( new Binding( "SelectedValue",
			dPSlaveDeviceConfigBindingSource, "Baudrate", true,
			DataSourceUpdateMode.OnPropertyChanged ) );
			
			dPSlaveDeviceConfigBindingSource.DataSource = configModel;

			((System.ComponentModel.ISupportInitialize)(this.dPSlaveDeviceConfigBindingSource)).EndInit();
		}

		public void unregister()
		{
			updateHandler.Dispose();

			// watchpointMonitor exists only when register took the non-modular path.
			if ( !configModel.ModularStation )
			{
				if ( watchpointMonitor != null )
					watchpointMonitor.Stop();
			}
		}

		public void Reload()
		{
			updateHandler.Reload();
		}

		public void Save( bool bCommit )
		{
			updateHandler.Save( bCommit );
		}


		#endregion

		#region IEditorPage Members

		public string PageName
		{
			get { return Res.DPSlaveConfigPageName; }
		}

		public System.Drawing.Icon Icon
		{
			get { return null; }
		}

		public Control Control
		{
			get { return this; }
		}

		public string PageIdentifier
		{
			get { return "DPSlaveDeviceConfigPage"; }
		}

		#endregion
	}
}
