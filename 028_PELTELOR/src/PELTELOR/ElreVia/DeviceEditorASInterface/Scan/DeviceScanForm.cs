/*
 * Hosts the scan dialog. Its buttons drive a ScanDialogController that does the scanning,
 * re-addressing and copying, while the form only orders those calls, disables its buttons while
 * one runs and closes on failure. The controller must be assigned before the form loads, because
 * Load hands it to the embedded scan control and starts the first scan. While the window handle
 * exists, the form follows the primary project's selection and closes when the primary project is
 * switched.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Scan
{
	[AssociatedOnlineHelpTopicAttribute( "core.DeviceScan.Devices.chm::/Scan_devices.htm" )]
	public partial class DeviceScanForm : Form
	{
		private ScanDialogController _controller;

		public DeviceScanForm()
		{
			InitializeComponent();
		}

		internal ScanDialogController Controller
		{
			get
			{
				return _controller;
			}
			set
			{
				_controller = value;
			}
		}

		#region Events

		protected override void OnHandleCreated( EventArgs e )
		{
			base.OnHandleCreated( e );
			// These handlers are attached when the handle is created and removed in
			// OnHandleDestroyed, so the engine does not keep raising events into a form that has
			// no window.
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler( OnPrimaryProjectSwitched );
			SystemInstances.Engine.Projects.PrimaryProject.SelectionChanged += new ProjectChangedEventHandler( OnGlobalObjectSelectionChanged );
		}

		protected override void OnHandleDestroyed( EventArgs e )
		{
			base.OnHandleDestroyed( e );
			SystemInstances.Engine.Projects.PrimaryProjectSwitched -= new PrimaryProjectSwitchedEventHandler( OnPrimaryProjectSwitched );
			// The primary project is checked for null before its selection handler is removed.
			if( SystemInstances.Engine.Projects.PrimaryProject != null )
			{
				SystemInstances.Engine.Projects.PrimaryProject.SelectionChanged -= new ProjectChangedEventHandler( OnGlobalObjectSelectionChanged );
			}
		}

		private void OnPrimaryProjectSwitched( IProject oldProject, IProject newProject )
		{
			if( oldProject != null )
			{
				// The old project's handler is detached here, because OnHandleDestroyed can only
				// reach whichever project is primary by then.
				oldProject.SelectionChanged -= new ProjectChangedEventHandler( OnGlobalObjectSelectionChanged );
			}
			Close();
		}

		private void OnGlobalObjectSelectionChanged( IProject project )
		{
			Controller.ChangeDeviceTreeSelection( project );

		}
		#endregion

		#region Eventhandlers for Controls

		private void DeviceScanForm_Load( object sender, EventArgs e )
		{
			CenterToParent();
			scanControl.Controller = this.Controller;
			PerformScan();
		}

		private void _btScan_Click( object sender, EventArgs e )
		{
			PerformScan();
		}

		private void PerformScan()
		{
			_btScan.Enabled = false;
			try
			{
				// Any exception from the scan closes the dialog and is not rethrown. The outer
				// finally re-enables the scan button either way.
				try
				{
					Controller.Scan();
				}
				catch
				{
					Close();
				}
			}
			finally
			{
				_btScan.Enabled = true;
			}
		}

		private void DeviceScanForm_FormClosed( object sender, FormClosedEventArgs e )
		{
		}

		private void ReAddressButton_Click( object sender, EventArgs e )
		{
			EnableButtons( false );
			try
			{
				// After readdressing, a fresh scan refreshes the displayed slaves. A failure in
				// either step closes the form.
				Controller.ReAddress();
				Controller.Scan();
			}
			catch
			{
				Close();
			}
			finally
			{
				EnableButtons( true );
			}
		}

		private void EnableButtons( bool enabled )
		{
			_btScan.Enabled = enabled;
			_btCopyAllProject.Enabled = enabled;
			// Copy stays disabled unless exactly one node is selected, even when the other buttons
			// are enabled.
			_copyButton.Enabled = ( enabled && Controller.SelectedNodes.Count == 1 );
			_btClose.Enabled = enabled;
			ReAddressButton.Enabled = enabled;
		}

		private void _btCopyAllProject_Click( object sender, EventArgs e )
		{

			EnableButtons( false );
			// There is no catch here: exceptions from the copy propagate after the finally has
			// re-enabled the buttons.
			try
			{
				bool proceed = true;
				// The confirmation is asked only when the controller reports that data would be
				// overwritten. The prompt defaults to No, and only an explicit Yes copies
				// everything and closes the dialog.
				if ( _controller.CheckOverwrite() )
				{
					PromptResult pr = SystemInstances.Engine.MessageService.Prompt( Strings.ConfirmOverwrite, PromptChoice.YesNo, PromptResult.No );
					proceed = ( pr == PromptResult.Yes );
				}
				if ( proceed )
				{
					Controller.CopyAllToProject();
					Close();
				}
			}
			finally
			{
				EnableButtons( true );
			}
		}

		private void CopyButton_Click( object sender, EventArgs e )
		{
			EnableButtons( false );
			try
			{
				Controller.CopyToProject();
			}
			finally
			{
				EnableButtons( true );
			}
		}


		private void _btClose_Click( object sender, EventArgs e )
		{
			Close();
		}

		#endregion
		internal void EnableCopy( bool enableCopy )
		{
			_copyButton.Enabled = enableCopy;
		}



	}
}
