/*
 * Opens and drops the online connection used to scan an ASi network and sends slave address
 * changes through it. Connect first drops any earlier connection. It then climbs the device tree
 * from the given device to the first device whose communication settings name a gateway, and
 * connects to that device's online device. ChangeAddress depends on a live connection made by
 * Connect.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Scan
{
	internal class DeviceScanner
	{
		private ByteOrder _byteorder;
		IDeviceIdentification _plcidentification;
		IOnlineDevice onlineDevice;
		IDeviceObject rootDevice;

		/// <summary>
		/// The walk starts at the root device itself and follows ParentObjectGuid until it finds a
		/// non-empty gateway. It records that device's identification and returns its guid, or
		/// returns Guid.Empty at the top of the tree or when the root is not a device. Along the
		/// way it sets the byte order from the active application's code generator: MSB first when
		/// Motorola order is used.
		/// </summary>
		Guid GetGatewayGuid( IDeviceObject rootDevice )
		{
			IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
			if( primaryProject != null )
			{
				Guid appGuid = primaryProject.ActiveApplication;
				ICompileContext compileContext = SystemInstances.LanguageModelMgr.GetCompileContext( appGuid );
				if( compileContext != null && compileContext.Codegenerator != null )
				{

					_byteorder = compileContext.Codegenerator.MotorolaByteOrder ? ByteOrder.MsbFirst : ByteOrder.LsbFirst ;
				}
			}

			Guid deviceAncestor = rootDevice.MetaObject.ObjectGuid;
			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub( rootDevice.MetaObject.ProjectHandle, deviceAncestor );
			if( typeof( IDeviceObject ).IsAssignableFrom( stub.ObjectType ) )
			{
				do
				{
					IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead( rootDevice.MetaObject.ProjectHandle, deviceAncestor );
					IDeviceObject device = (IDeviceObject)metaObject.Object;
					if( device.CommunicationSettings.Gateway != Guid.Empty )
					{
						_plcidentification = device.DeviceIdentification;
						return deviceAncestor;
					}
					else
					{
						deviceAncestor = metaObject.ParentObjectGuid;
						if( deviceAncestor == Guid.Empty )
							return Guid.Empty;
					}
				} while( true );
			}
			return Guid.Empty;
		}

		internal bool Connect( IDeviceObject rootDevice )
		{
			Disconnect();
			Guid gatewayGuid = GetGatewayGuid( rootDevice );
			if( gatewayGuid != Guid.Empty )
			{
				onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice( gatewayGuid );
				onlineDevice.Connect();
				this.rootDevice = rootDevice;
			}

			// When no gateway device is found, onlineDevice stays null from Disconnect, so the
			// result is false.
			return onlineDevice != null;
		}

		internal void Disconnect()
		{
			// Exceptions while disconnecting are swallowed. The finally clears both fields so that
			// a later Connect starts from nothing.
			try
			{
				if( onlineDevice != null && onlineDevice.IsConnected )
				{
					rootDevice = null;
					onlineDevice.Disconnect();
				}
			}
			catch
			{
				//may results from not correct gateway settings -> try finally
			}
			finally
			{
				onlineDevice = null;
				rootDevice = null;
			}
		}

		internal bool ChangeAddress( byte slaveAddress, byte newAddress  )
		{
			if (onlineDevice != null && onlineDevice.IsConnected)
			{
				foreach (IConnector plc in rootDevice.Connectors)
				{
					// Only the first connector that is a parent-role ASi master and also
					// implements IConnector5 receives the command.
					if (plc.ModuleType == ASiModuleType.MASTER && plc.ConnectorRole == ConnectorRole.Parent && plc is IConnector5)
					{
						ASiCommand asiCmdExec = new ASiCommand(onlineDevice as IOnlineDevice2);
						asiCmdExec.ChangeSlaveAddress(plc as IConnector5, slaveAddress, newAddress);
						return true;
						//erstes Master-Gerät am Scan-Gerätereicht schon

					}
				}

				// The method returns true whenever it is connected, even if no connector matched
				// and no command was sent. It returns false only when not connected.
				return true;

			}
			return false;
		}

	}
}
