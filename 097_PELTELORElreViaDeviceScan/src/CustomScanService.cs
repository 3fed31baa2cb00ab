namespace PELTELOR.ElreVia.DeviceScan
{
	using System;
	using System.Collections.Generic;
	
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.DeviceObject;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Utilities;
	
	/// <summary>
	/// Device independent service interface.
	/// </summary>
	[TypeGuid("{F02ECCBB-BCEE-4fda-AFF0-139792FEB705}")]
	[SystemInterface("PELTELOR.ElreVia.DeviceScan.ICustomScanService")]
	class CustomScanService : ICustomScanService
	{
		IOnlineDevice onlineDevice;
		IDeviceObject rootDevice;
		/// <summary>
		/// Create new device independend service interface
		/// </summary>
		/// <param name="rootDevice">root</param>
		/// <returns>true if connection established</returns>
		public bool Connect(IDeviceObject rootDevice)
		{
			// Drops any earlier connection and root first, so a failed or refused connect leaves
			// the service disconnected rather than holding the previous device.
			Disconnect();
			
			ScanDeviceFromTarget scan = new ScanDeviceFromTarget();
			Guid guid = scan.GetGatewayGuid(rootDevice);
			if(guid != Guid.Empty)
			{
				onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(guid);
				if(onlineDevice != null)
				{
					if(!onlineDevice.IsConnected)
						onlineDevice.Connect();
					// remember root only if online is possible
					this.rootDevice = rootDevice;
				}
			}
			else
				throw new DeviceConnectFailedException(PELTELOR.ElreVia.DeviceScan.strings.No_Gateway);
			// False when the online manager has no device for the gateway; the root is then left
			// null.
			return onlineDevice != null;
		}
		
		/// <summary>
		/// Disconnect
		/// </summary>
		public void Disconnect()
		{
			// Errors while disconnecting are ignored; the finally block always clears both fields,
			// so calling this twice does no harm.
			try
			{
				if(onlineDevice != null && onlineDevice.IsConnected)
					onlineDevice.Disconnect();
			}
			catch { }
			finally
			{
				onlineDevice = null;
				rootDevice = null;
			}
		}
		/// <summary>
		/// Freigeben der Ressourcen.
		/// </summary>
		public void Dispose()
		{
			Disconnect();
		}
		
		/// <summary>
		/// Open for service
		/// </summary>
		/// <param name="type">the type</param>
		/// <returns>reader for result</returns>
		public IServiceReader OpenScanService(ushort type)
		{
			if(onlineDevice != null && onlineDevice.IsConnected)
			{
				ScanDeviceFromTarget scan = new ScanDeviceFromTarget();
				ulong moduleInstance = scan.GetModuleInstance(rootDevice, type);
				
				ITaggedServiceWriter writer = onlineDevice.CreateService(11L, 1);
				
				IComplexNodeWriter parameter = writer.AddComplexTag(0x81); // 129 - complex tag
				IDataNodeWriter dataWriter = parameter.AddDataTag(0x04, ContentAlignment.Align40);
				dataWriter.Write(type);
				// Only the low 32 bits of the module instance go into the request.
				dataWriter.Write((uint)moduleInstance);
				dataWriter.Write((uint)0);
				// Pads the data tag with zero bytes to the alignment chosen when the tag was
				// added.
				dataWriter.AlignWithFillByte((byte)0);
				
				IServiceReader result = onlineDevice.ExecuteService(writer);
				
				return result;
			}
			else
				throw new OnlineManagerException(strings.ErrorNotConnected);
		}
		
		/// <summary>
		/// Parse the binary BrowseConnector Result
		/// </summary>
		/// <param name="reader">the result of BrowseConnector</param>
		/// <returns>List of connectors</returns>
		public List<IScanConnector> ParseScanResult(IServiceReader reader)
		{
			ScanResultParser scanParser = new ScanResultParser(reader);
			ushort errorCode;
			List<IScanConnector> scanResult = scanParser.ReadData(out errorCode);
			
			if(errorCode == 0x17) // device not logged in
				throw new ApplicationNotLoggedInException(String.Format(strings.ErrorFunctionLogin, strings.FunctionScan));
			
			// Any other non-zero error code is not raised; the connectors parsed so far are
			// returned.
			if(errorCode == 0x302 || errorCode == 0x301)
				throw new UnknownCommandException(String.Format(strings.ErrorCommmandNotSupported, strings.FunctionScan), false);
			return scanResult;
		}
	}
}
