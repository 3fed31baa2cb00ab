/*
 * Backs the ASi scan command by checking whether the single selected node is a device that can be
 * scanned, and by opening the scan dialog for it. Only one dialog exists at a time. It is held in
 * a static field that the dialog's FormClosed handler clears, so a new dialog can open only after
 * the previous one has closed. The dialog and its controller are wired to each other before the
 * dialog is shown modelessly over the main frame.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Scan
{
	class ScanASiCommandHelper
	{
		public readonly static Guid GUID_DEVICEOBJECTFACTORY = new Guid( "{84d12aa5-3225-473b-9df6-18af40889bdf}" );
		public readonly static Guid GUID_PLUGDEVICECOMMAND = new Guid( "{3c9bacd6-cc7d-4ae7-90a6-d35fe7685028}" );

		/// <summary>
		/// This is null whenever no scan dialog is open, and ScanDevice does nothing while it is
		/// set.
		/// </summary>
		static DeviceScanForm scanDialog = null;

		//primaryProject can not be null, since device selected
		internal static bool CheckScanDeviceSelected( IProject primaryProject )
		{
			ISVNode[] selected = primaryProject.SelectedSVNodes;
			if( selected != null && selected.Length == 1 )
			{

				// Scanning is offered if the device's own driver info supports it, or otherwise if
				// the driver info of any of its connectors does.
				IDeviceObject2 device = GetSelectedDevice( selected[0] );
				if( device != null && device.DriverInfo is IDriverInfo3 )
				{
					IDriverInfo3 driverInfo = (IDriverInfo3)device.DriverInfo;
					if( driverInfo.DeviceScanSupported )
					{
						return true;
					}

					foreach( IConnector slave in device.Connectors )
					{
						driverInfo = (IDriverInfo3)((IConnector2)slave).DriverInfo;
						if( driverInfo.DeviceScanSupported )
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		internal static bool CheckASiMasterDeviceSelected( IProject primaryProject )
		{
			ISVNode[] selected = primaryProject.SelectedSVNodes;
			if( selected != null && selected.Length == 1 )
			{
				IDeviceObject2 device = GetSelectedDevice( selected[0] );
				if( device != null )
				{
					// Returns true as soon as any connector is an ASi master, whatever its role.
					foreach( IConnector plc in device.Connectors )
					{
						if( plc.ModuleType == ASiModuleType.MASTER )
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private static IDeviceObject2 GetSelectedDevice( ISVNode selectedSVNode )
		{
			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub( selectedSVNode.ProjectHandle, selectedSVNode.ObjectGuid );
			Debug.Assert( stub != null );
			// A node whose type is not IDeviceObject2, or whose object cannot be read, yields
			// null.
			if( typeof( IDeviceObject2 ).IsAssignableFrom( stub.ObjectType ) )
			{
				IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead( selectedSVNode.ProjectHandle, selectedSVNode.ObjectGuid );
				if( metaObject != null )
				{
					return (IDeviceObject2)metaObject.Object;
				}
			}
			return null;
		}


		internal  static void Execute( IProject primaryProject )
		{
			ISVNode[] selected = primaryProject.SelectedSVNodes;
			if( selected != null && selected.Length == 1 )
			{

				IDeviceObject2 device = GetSelectedDevice( selected[0] );
				ScanDevice( device );
			}
			return;
		}



		public static void ScanDevice( IDeviceObject device )
		{
			if( scanDialog == null )
			{
				try
				{
					scanDialog = new DeviceScanForm();
					ScanDialogController controller = new ScanDialogController( device );
					controller.ScanDialog = scanDialog;
					scanDialog.Controller = controller;

					scanDialog.FormClosed += ( obj, ea ) =>
						{
							scanDialog = null;
						};


					scanDialog.Show( SystemInstances.FrameForm );

				}
				catch( Exception ex )
				{
					// If creating or showing the dialog fails, the partly built dialog is closed.
					// The error message appears only when that Close itself throws. The field is
					// reset either way, so a later call can try again.
					try
					{
						scanDialog.Close();
					}
					catch
					{
						SystemInstances.Engine.MessageService.Error( String.Format( Strings.UnexpectedError, ex.Message ) );
					}

					scanDialog = null;
				}
			}


		}
	}
}
