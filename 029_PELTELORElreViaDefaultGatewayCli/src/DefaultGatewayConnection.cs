using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ServiceProcess;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;

namespace PELTELOR.ElreVia.DefaultGatewayClient
{
	class DefaultGatewayConnection : IGatewayConnection2
	{
		#region Declaration
		private uint _hGateway = Utils.INVALID_HANDLE;
		private GatewayDriver _driver;
		private IGatewayParams _params;
		private DefaultGatewayClient _client;
		private uint _uiLastRequestId;
		private ConnectAsyncResult _connectAsyncResult;
		private EnumDevicesAsyncResult _enumDevicesAsyncResult;

		// Constructor
		public DefaultGatewayConnection(IGatewayDriver driver, DefaultGatewayClient client, IGatewayParams gwParams)
		{
			_client = client;
			_params = gwParams;
			_driver = driver as GatewayDriver;

			if (_driver == null)
			{
				throw new ArgumentException(Strings.ErrGwDriverInvalid);
			}
		}
		#endregion

		#region Properties
		// IGatewayConnection Properties
		public IGatewayDriver Driver
		{
			get
			{
				lock (this)
				{
					return _driver;
				}
			}
		}

		// IGatewayConnection Properties
		public IGatewayParams DriverParams
		{
			get
			{
				lock (this)
				{
					return _params;
				}
			}
		}
		#endregion

		#region Methods
		// IGatewayConnection Methods
		public IAsyncResult BeginConnect(AsyncCallback asyncCallback, object state)
		{
			lock (this)
			{
				PARAMLIST paramList = new PARAMLIST();

				if (_connectAsyncResult != null) { throw new InvalidOperationException("Already connected"); }
	
				//Create a request id which is handed to the gateway client as user data.
				long longGcHandle = CreateRequestId();
				
				try
				{
					//Create a new ConnectAsyncResult. This instance is used internally by this class
					//	to store information regarding the connnection (especally the AsyncCallback
					//	member which is called by ConnectCallback().					
					_connectAsyncResult = new ConnectAsyncResult(state, asyncCallback);

					//Create a new NativeGatewayResult, which is the structure to be passed to the CH.
					_connectAsyncResult._nativeAsyncRes = new ASYNCRESULT();
					//Create a delegate to the connect-callback method.
					_connectAsyncResult._nativeAsyncRes.pfCallback = new PFASYNCCALLBACK(ConnectCallback);

					//Allocate unmanaged memory and store the request id in it. The length of the memory is
					//	the size of the request id. The address of the memory is stored in the
					//	member pUser of the connectAsyncResult.
					CallbackAdministrator.RegisterCallback(_connectAsyncResult._nativeAsyncRes.pfCallback);
					_connectAsyncResult._nativeAsyncRes.pUser = Marshal.AllocHGlobal(Marshal.SizeOf(longGcHandle));
					Marshal.WriteInt64(_connectAsyncResult._nativeAsyncRes.pUser, longGcHandle);

					// _connectAsyncResult._nativeAsyncRes.pfCallback			; delegate to this.ConnectCallback()
					// _connectAsyncResult._nativeAsyncRes.pUser				; pointer to unmanaged memory space containing the request id

					//Convert the driver parameters.
					_driver.BuildParamsList(DriverParams, ref paramList);

					StartLocalGateway(_driver);

					//Call BeginConnectToGateway with the Out parameter gatewayHandle. This handle can only be used
					//	if the Call of BeginConnection returns ERROR.Ok.
					uint gatewayHandle;
					ERROR eRet =  (ERROR)GatewayClientDll.BeginConnectToGateway(_driver.Id, 
											paramList.nNumParams, paramList.paramsList, out gatewayHandle, 
											ref _connectAsyncResult._nativeAsyncRes);	

					//If everything runs well, the BeginConnectToGateway member store the gatewayHandle, which is the result
					//	of the CH.
					if (eRet == ERROR.Ok)
					{
						_connectAsyncResult.GatewayHandle = gatewayHandle;
					}

					//Without a pending request the callback is not called, so its delegate is released here.
					if (eRet != ERROR.Pending)
					{
						CallbackAdministrator.DeRegisterGcHandle(_connectAsyncResult._nativeAsyncRes.pfCallback);
					}

					//ERROR.Pending indicates, that the gateway connects asynchronously, so it will be notified later
					//	through _connectAsyncResult._nativeAsyncRes.pfCallback (ConnectCallback()). So the CompletedSynchronously property
					//	of the connectasyncresult class is FALSE.
					_connectAsyncResult.Result = eRet;
					_connectAsyncResult.CompletedSynchronously = (eRet == ERROR.Pending) ? false : true;
					return _connectAsyncResult;
				}
				catch
				{
					//Examine, if the parameter of the _connectAsyncResult is unused (is IntPtr.Zero). If it is not zero,
					//	cleaning up is necessary.
					if (_connectAsyncResult._nativeAsyncRes.pUser != IntPtr.Zero)
					{
						Marshal.FreeHGlobal(_connectAsyncResult._nativeAsyncRes.pUser);
					}
					_connectAsyncResult._nativeAsyncRes.pUser = IntPtr.Zero;
					//Ensure that the _connectAsyncResult is resetted, especially the destroyed IntPtr pUser!
					_connectAsyncResult = null;
					//this exception is immediately is thrown to the caller of this Begin... member function.
					throw;
				}
				finally
				{
					paramList.Dispose();
				}
			}
		}

		// IGatewayConnection Methods
		public void EndConnect(IAsyncResult result)
		{
			ERROR eRet;

			lock (this)
			{
				if (result == null || Object.Equals(result, _connectAsyncResult) == false)
				{
					throw new System.ArgumentException();					
				}
			}

			//Wait until the connection was established, but not longer than the timeout.
			bool bCompleted = true;
			if (result.IsCompleted == false)
			{
				if (_driver.ConnectionTimeoutSeconds < 40)
				{
					//Realistic initial timeout of 120 seconds
					bCompleted = ActiveWaitWithTimeout(result, 120);
				}
				else
				{
					//Use ConnectionTimoutSeconds property of driver
					bCompleted = ActiveWaitWithTimeout(result, _driver.ConnectionTimeoutSeconds);
				}
			}

			lock (this)
			{
				try
				{
					//The request still pends; the memory containing the request id is released by the callback.
					if (bCompleted == false && result.IsCompleted == false)
					{
						Utils.ThrowResultException(ERROR.Timeout);
					}

					//Close the wait handle in the calling thread.
					if (_connectAsyncResult.HasWaitHandle)
					{
						_connectAsyncResult.AsyncWaitHandle.Close();
					}

					//Free the unmanaged memory containing the request id, if not done by the callback.
					if (_connectAsyncResult._nativeAsyncRes.pUser != IntPtr.Zero)
					{
						Marshal.FreeHGlobal(_connectAsyncResult._nativeAsyncRes.pUser);
					}

					_connectAsyncResult._nativeAsyncRes.pUser = IntPtr.Zero;

					eRet = _connectAsyncResult.Result;
										
					if (eRet != ERROR.Ok)
					{						
						Utils.ThrowResultException(eRet);
					}
					else
					{
						_hGateway = _connectAsyncResult.GatewayHandle;
					}
				}
				finally
				{
					_connectAsyncResult = null;
				}
			}
		}

		// IGatewayConnection Methods
		public bool IsConnected
		{
			get
			{
				lock (this)
				{
					return (_hGateway == Utils.INVALID_HANDLE) ? false : true;
				}
			}
		}

		// IGatewayConnection Methods
		public IAsyncResult BeginDisconnect(AsyncCallback asyncCallback, object state)
		{
			// IMPORTANT: no deregistration of an active enumdevices request in progress is done at the gateway.
			//	A data inconsistent state between gc and gw may result. Therefore a second connect procedure
			//	may not call the enum callback.

			//if the gateway is connected, so disconnect it. Because there is no pending work which should be waited
			//  on, disconnect directly.
			lock (this)
			{
				if (IsConnected == true)
				{
					try
					{
						GatewayClientDll.DisconnectFromGateway(_hGateway);
					}
					catch {}

					_hGateway = Utils.INVALID_HANDLE;
				}

				return new DisconnectAsyncResult(state);
			}
		}

		// IGatewayConnection Methods
		public void EndDisconnect(IAsyncResult result)
		{
			//Result is ignored. Nothing can be done with it, becasue it was finished directly in BeginDisconnect.
		}

		//IGatewayConnection Methods
		public IAsyncResult BeginEnumDevices(EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state)
		{
			lock (this)
			{
				if (_hGateway == Utils.INVALID_HANDLE)
				{
					throw new GWNotConnectedException("No connection to gateway");
				}

				if (_enumDevicesAsyncResult != null)
				{
					throw new GWNumRequestsException("Cannot handle more then one enum devices request at a time");
				}

				if (_client.CheckVersion(1, 6))
				{
					_enumDevicesAsyncResult = new EnumDevicesAsyncResult(state, deviceCallback, asyncCallback);

					_enumDevicesAsyncResult.NativeNodeInfoCallback2 = new GatewayClientDll.NodeInfoCallback2(NodeInfoCallback2);

					//Create a delegate to the enumdevicescallback method.
					_enumDevicesAsyncResult._nativeAsyncRes.pfCallback = new PFASYNCCALLBACK(EnumDevicesAsyncCallback);
					_enumDevicesAsyncResult._nativeAsyncRes.pUser = IntPtr.Zero;

					CallbackAdministrator.RegisterCallback(_enumDevicesAsyncResult._nativeAsyncRes.pfCallback);

					//Call CH member to query the infos of all nodes.
					ERROR eRet = (ERROR)GatewayClientDll.BeginIncrementalResolveAllNodes2(_hGateway, 
						CreateRequestId(), _enumDevicesAsyncResult.NativeNodeInfoCallback2, 
						ref _enumDevicesAsyncResult._nativeAsyncRes);

					//If the result is ERROR.Pending, the request runs asynchronously and the callbacks
					//	are called later.
					if (eRet == ERROR.Pending)
					{
						return _enumDevicesAsyncResult; 
					}
	
					//The request could not be started. Reset the _enumDevicesAsyncResult.
					_enumDevicesAsyncResult = null;
					//Throw an exception of a special type.
					throw new GWException("Unknown error: 0x" + ((int)eRet).ToString("X"));
				}
				else
				{
					_enumDevicesAsyncResult = new EnumDevicesAsyncResult(state, deviceCallback, asyncCallback);

					_enumDevicesAsyncResult.NativeNodeInfoCallback = new GatewayClientDll.NodeInfoCallback(NodeInfoCallback);

					//Create a delegate to the enumdevicescallback method.
					_enumDevicesAsyncResult._nativeAsyncRes.pfCallback = new PFASYNCCALLBACK(EnumDevicesAsyncCallback);
					_enumDevicesAsyncResult._nativeAsyncRes.pUser = IntPtr.Zero;

					CallbackAdministrator.RegisterCallback(_enumDevicesAsyncResult._nativeAsyncRes.pfCallback);

					//Call CH member to query the infos of all nodes.
					ERROR eRet =  (ERROR)GatewayClientDll.BeginIncrementalResolveAllNodes(_hGateway, 
						CreateRequestId(), _enumDevicesAsyncResult.NativeNodeInfoCallback, 
						ref _enumDevicesAsyncResult._nativeAsyncRes);					

					//If the result is ERROR.Pending, the request runs asynchronously and the callbacks
					//	are called later.
					if (eRet == ERROR.Pending)
					{
						return _enumDevicesAsyncResult; 
					}
	
					//The request could not be started. Reset the _enumDevicesAsyncResult.
					_enumDevicesAsyncResult = null;
					//Throw an exception of a special type.
					throw new GWException("Unknown error: 0x" + ((int)eRet).ToString("X"));
				}
			}
		}

		// IGatewayConnection Methods
		public void EndEnumDevices(IAsyncResult asyncResult)
		{
			EnumDevicesAsyncResult result;

			lock (this)
			{
				//No pending enum devices request.
				if (_enumDevicesAsyncResult == null)
				{
					return;
				}

				//store the enumDevicesAsyncResult in the local variable result
				result = _enumDevicesAsyncResult;
				//reset the actual enumDevicesAsyncResult
				_enumDevicesAsyncResult = null;
			}

			//if the request is not completed wait until it will be.
			if (result.IsCompleted == false)
			{
				ActiveWait(result);
			}
			
			lock (this)
			{
				//if the asyncResult has a waithandle close it, because it is not needed any more.
				if (result.HasWaitHandle)
				{
					result.AsyncWaitHandle.Close();
				}
			}
		}
		#endregion		

		#region Utility Methods
		public static void ActiveWait(IAsyncResult asyncResult)
		{
			//Wait on the AsyncWaitHandle in short steps and keep the message loop of the calling thread
			//	running meanwhile. Our async results never time out.
			while (asyncResult.AsyncWaitHandle.WaitOne(100, false) == false)
			{
				Application.DoEvents();

				if (asyncResult.IsCompleted)
				{
					break;
				}
			}
		}

		//Not all CH functions support a timeout. 
		public static bool ActiveWaitWithTimeout(IAsyncResult asyncResult, int nSeconds)
		{
			TimeSpan ts = new TimeSpan(0, 0, nSeconds);
			DateTime dtStart = DateTime.Now;

			while (asyncResult.AsyncWaitHandle.WaitOne(100, false) == false)
			{
				Application.DoEvents();

				if (asyncResult.IsCompleted)
				{
					break;
				}

				//Check elapsed seconds
				DateTime dtNow = DateTime.Now;
				if (dtNow - dtStart > ts)
				{
					return false;
				}
			}

			return true;
		}

		internal uint Handle
		{
			get
			{
				return _hGateway;
			}
		}

		internal void StartLocalGateway(GatewayDriver driver)
		{
			try
			{
				if (driver.DriverGuid.Equals(Utils.GUID_DRIVERTCPIP) == true)
				{
					IGatewayParams driverParams = this.DriverParams;

					string address = driverParams[0] as string;
					if (address != null && (address.Equals("localhost") || address.Equals("127.0.0.1")))
					{
						// we have a tcp ip driver to localhost. so start the gateway service if not active
						string gatewayServiceName = null;
						if (SystemInstances.Engine is IEngine3)
							gatewayServiceName = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetStringValue("DefaultGatewayClient", "GatewayServiceName");

						if (gatewayServiceName == null)
							gatewayServiceName = "ElreVia Gateway V3";

						ServiceController sc = new ServiceController(gatewayServiceName);
						if (sc.Status == ServiceControllerStatus.StopPending)
							sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 1));
						
						if (sc.Status == ServiceControllerStatus.Stopped)
						{
							sc.Start();
							sc.Refresh();
						}

						DateTime dtStart = DateTime.Now;
						TimeSpan timespan = new TimeSpan(0, 0, 5);
						while (sc.Status == ServiceControllerStatus.StartPending)
						{
							if (DateTime.Now - dtStart >= timespan)
								break;
							System.Threading.Thread.Sleep(100);
							sc.Refresh();
						}
						sc.Dispose();
					}
				}
			}
#if DEBUG
			catch(Exception e)
			{
				Debug.WriteLine(e.ToString());
#else
			catch
			{
#endif
			}
		}

		internal uint CreateRequestId()
		{
			return _uiLastRequestId++;
		}

		//! Callback method for the function BeginConnectToGateway.
		/*! \param pAsyncRes Result of the asnychronous call.
		*/
		internal void ConnectCallback(ref ASYNCRESULT pAsyncRes)
		{
			ConnectAsyncResult result = null;

			lock(this)
			{
			//Released unmanaged memory by the GC. 
			CallbackAdministrator.DeRegisterGcHandle(pAsyncRes.pfCallback);

			//Reset the temp member gatewayHandle.
			uint gatewayHandle = Utils.INVALID_HANDLE;

			//Check, if all parameter are in a consistent state.
			if (_connectAsyncResult == null)
			{
				//The connect request was abandoned after a timeout. Release the memory containing the request id.
				Marshal.FreeHGlobal(pAsyncRes.pUser);
			}
			else if (_connectAsyncResult._nativeAsyncRes.pUser.Equals(pAsyncRes.pUser) == false ||
				 pAsyncRes.pUser == IntPtr.Zero)
			{
				//No! It is likely an unknown callback sent to the instance. Cleanup is not performed.
				Debug.Fail("Unexpected connect callback");
			}
			else
			{
				ERROR eRet;

				//Create a sync result by processing the async result instance passed by the parameter of this function.
				eRet = (ERROR)GatewayClientDll.EndConnectToGateway(ref pAsyncRes, ref gatewayHandle);

				//No need for these resources, release them properly.
				Marshal.FreeHGlobal(_connectAsyncResult._nativeAsyncRes.pUser);
				_connectAsyncResult._nativeAsyncRes.pUser = IntPtr.Zero;

				//Store a valid gateway handle only if the call of EndConnectToGateway returns ERROR.Ok.
				if (eRet == ERROR.Ok)
				{
					_connectAsyncResult.GatewayHandle = gatewayHandle;
				}

				_connectAsyncResult.Result = eRet;

				//Set the result as completed (IsCompleted will be changed to true). This indicates waiting thread(s), that
				//	the conncetion has terminated. 
				_connectAsyncResult.SetWaitHandle();

				//Keep the ConnectAsyncResult, so we can call the registered AsyncCallback function if supplied with
				//	BeginConnect outside this lock.
				result = _connectAsyncResult;
			}
			}

			//See if the user already passed in a callback.
			if (result != null && result.Callback != null)
			{
				result.Callback(result);
			}
		}

		//! Callback method for the function BeginIncrementalResolveAllNodes.
		/*! \param dwUser Supplied
			\param addrDevice Device Address
			\param addrParent Perent Address
			\param nMaxChannels Maxmimum number of configurated chnnels on the node
			\param dwTargetId Target ID
			\param stNodeName Name of the node
			\param stTargetName Name of the target
		*/
		internal void NodeInfoCallback(uint dwUser, NODEADDR addrDevice, NODEADDR addrParent, 
			int nMaxChannels, uint dwTargetId, string stNodeName, string stTargetName)
		{
			try
			{
				EnumDevicesAsyncResult result = null;

				lock (this)
				{
					//Only one operation on the connection class level is supported at a time.
					if (_enumDevicesAsyncResult != null)
					{
						CallbackAdministrator.DeRegisterGcHandle(_enumDevicesAsyncResult.AsyncCallback);
					}

					//The result is stored in a temporary variable, so the device callback is called outside the lock.
					result = _enumDevicesAsyncResult;
				}

				if (result != null)
				{
					ITargetDescription td;
					//convert the parameters of the callback to application type
					IDeviceAddress da = new DeviceAddress(addrDevice.ToString());
					IDeviceAddress parentDa = new DeviceAddress(addrParent.ToString());

					td = SystemInstances.OnlineMgr.CreateTargetDescription(da, parentDa, stNodeName,  stTargetName);
					result.DeviceCallback(td, result);
				}
			}
			catch(Exception ex)
			{
				Debug.WriteLine(ex);
			}
		}

		//! Callback method for the function BeginIncrementalResolveAllNodes2.
		/*! \param dwUser Supplied
			\param addrDevice Device Address
			\param addrParent Perent Address
			\param nMaxChannels Maxmimum number of configurated chnnels on the node
			\param dwTargetType Target type
			\param dwTargetId Target ID
			\param dwTargetVersion Target version
			\param pstNodeName Name of the node
			\param pstDeviceName Name of the device
			\param pstVendorName Name of the vendor
		*/
		internal void NodeInfoCallback2(uint dwUser, NODEADDR addrDevice, NODEADDR addrParent, 
			int nMaxChannels, uint dwTargetType, uint dwTargetId, uint dwTargetVersion, 
			String pstNodeName, String pstDeviceName, String pstVendorName)
		{
			try
			{
				EnumDevicesAsyncResult result = null;

				lock (this)
				{
					result = _enumDevicesAsyncResult;
				}

				if (result != null)
				{
					ITargetDescription td;
					//convert the parameters of the callback to application type
					IDeviceAddress da = new DeviceAddress(addrDevice.ToString());
					IDeviceAddress parentDa = new DeviceAddress(addrParent.ToString());

					IOnlineManager3 onlineMgr = (IOnlineManager3) SystemInstances.OnlineMgr;
					ITargetDescription2 td2 = onlineMgr.CreateTargetDescription2(da, parentDa, 
						dwTargetType, dwTargetId, dwTargetVersion, pstNodeName, pstDeviceName, pstVendorName);
					td = td2;
					result.DeviceCallback(td, result);
				}
			}
			catch(Exception ex)
			{
				Debug.WriteLine(ex);
			}
		}

		//! Callback method for the function BeginIncrementalResolveAllNodes.
		/*! \param pAsyncRes Async result contains infos about future and current state of an async operation of the CH.
		*/	
		internal void EnumDevicesAsyncCallback(ref ASYNCRESULT pAsyncRes)
		{
			EnumDevicesAsyncResult result = null;
			try
			{
				lock (this)
				{					
					if (_enumDevicesAsyncResult != null)
					{
						CallbackAdministrator.DeRegisterGcHandle(pAsyncRes.pfCallback);
					}

					//Store the _enumDevicesAsyncResult member in the temporary variable, to set the wait handle and
					//	inform the waiting thread to return from EndEnumDevices().  
					result = _enumDevicesAsyncResult;
				}

				if (result != null)
				{					
					//Create a sync result by processing the async result instance passed by the parameter of this function.
					ERROR eRet = (ERROR)GatewayClientDll.EndIncrementalResolveAllNodes(ref pAsyncRes);
					
					//If no device was found, a timeout may occur. We treat timeout errors like ERROR.Ok.
					if (eRet == ERROR.Timeout)
					{
						eRet = ERROR.Ok;
					}

					//We only have 1 result (no-multiple results)
					result.IsCompleted = true;

					//Set the result as completed. This indicates waiting thread(s), that the request has terminated. 
					result.SetWaitHandle();

					//invoke async completed callback instead of explicitly calling EndEnumDevices (which is not guarantueed to be called)
					if (result.AsyncCallback != null)
					{
						SystemInstances.Engine.InvokeInPrimaryThread(result.AsyncCallback, new object[] { result }, true);
					}
				}
			}
			catch(System.Exception ex)
			{
				Debug.Fail(ex.ToString());
			}
		}

		#region IGatewayConnection member

		public IAsyncResult BeginResolveBlockDriverAddress(BlockDriverType blkDrvType, byte byBlkDrvFlags, byte byAddrBitLength, byte[] byAddress, EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state)
		{
			lock (this)
			{
				if (_hGateway == Utils.INVALID_HANDLE)
				{
					throw new GWNotConnectedException("No connection to gateway");
				}

				if (_enumDevicesAsyncResult != null)
				{
					throw new GWNumRequestsException("Cannot handle more then one enum devices request at a time");
				}

				if (_client.CheckVersion(1, 8))
				{
					_enumDevicesAsyncResult = new EnumDevicesAsyncResult(state, deviceCallback, asyncCallback);

					_enumDevicesAsyncResult.NativeNodeInfoCallback2 = new GatewayClientDll.NodeInfoCallback2(NodeInfoCallback2);

					//Create a delegate to the resolve callback method.
					_enumDevicesAsyncResult._nativeAsyncRes.pfCallback = new PFASYNCCALLBACK(ResolveBlockDriverAddressAsyncCallback);
					_enumDevicesAsyncResult._nativeAsyncRes.pUser = IntPtr.Zero;

					CallbackAdministrator.RegisterCallback(_enumDevicesAsyncResult._nativeAsyncRes.pfCallback);

					//Call CH member to resolve the block driver address.
					ERROR eRet = (ERROR)GatewayClientDll.BeginResolveBlockDriverAddress((byte)blkDrvType, byBlkDrvFlags, byAddrBitLength, byAddress, _hGateway, CreateRequestId(), 
						_enumDevicesAsyncResult.NativeNodeInfoCallback2, ref _enumDevicesAsyncResult._nativeAsyncRes);

					//If the result is ERROR.Pending, the request runs asynchronously and the callbacks
					//	are called later.
					if (eRet == ERROR.Pending)
					{
						return _enumDevicesAsyncResult; 
					}
	
					//The request could not be started. Reset the _enumDevicesAsyncResult.
					_enumDevicesAsyncResult = null;
					//Throw an exception of a special type.
					throw new GWException("Unknown error: 0x" + ((int)eRet).ToString("X"));
				}
				else
				{
					throw new GWException(Strings.ErrGwClientDllFeatureNotSupported + " (BeginResolveBlkDrvAddr)");
				}
			}
		}

		public void EndResolveBlockDriverAddress(IAsyncResult asyncResult)
		{
			EnumDevicesAsyncResult result;

			lock (this)
			{
				//No pending resolve request.
				if (_enumDevicesAsyncResult == null)
				{
					return;
				}

				//store the enumDevicesAsyncResult in the local variable result
				result = _enumDevicesAsyncResult;
				//reset the actual enumDevicesAsyncResult
				_enumDevicesAsyncResult = null;
			}

			//if the request is not completed wait until it will be.
			if (result.IsCompleted == false)
			{
				ActiveWait(result);
			}
			
			lock (this)
			{
				//if the asyncResult has a waithandle close it, because it is not needed any more.
				if (result.HasWaitHandle)
				{
					result.AsyncWaitHandle.Close();
				}
			}
		}

		public IAsyncResult BeginResolveAddress(byte byAddrComponentLength, byte[] byAddress, EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state)
		{
			lock (this)
			{
				if (_hGateway == Utils.INVALID_HANDLE)
				{
					throw new GWNotConnectedException("No connection to gateway");
				}

				if (_enumDevicesAsyncResult != null)
				{
					throw new GWNumRequestsException("Cannot handle more then one enum devices request at a time");
				}

				if (_client.CheckVersion(1, 8))
				{
					_enumDevicesAsyncResult = new EnumDevicesAsyncResult(state, deviceCallback, asyncCallback);

					_enumDevicesAsyncResult.NativeNodeInfoCallback2 = new GatewayClientDll.NodeInfoCallback2(NodeInfoCallback2);

					//Create a delegate to the resolve callback method.
					_enumDevicesAsyncResult._nativeAsyncRes.pfCallback = new PFASYNCCALLBACK(ResolveAddressAsyncCallback);
					_enumDevicesAsyncResult._nativeAsyncRes.pUser = IntPtr.Zero;

					CallbackAdministrator.RegisterCallback(_enumDevicesAsyncResult._nativeAsyncRes.pfCallback);

					//Call CH member to resolve the address.
					ERROR eRet = (ERROR)GatewayClientDll.BeginResolveAddress(byAddrComponentLength, byAddress, _hGateway, CreateRequestId(), 
						_enumDevicesAsyncResult.NativeNodeInfoCallback2, ref _enumDevicesAsyncResult._nativeAsyncRes);

					//If the result is ERROR.Pending, the request runs asynchronously and the callbacks
					//	are called later.
					if (eRet == ERROR.Pending)
					{
						return _enumDevicesAsyncResult;
					}
	
					//The request could not be started. Reset the _enumDevicesAsyncResult.
					_enumDevicesAsyncResult = null;
					//Throw an exception of a special type.
					throw new GWException("Unknown error: 0x" + ((int)eRet).ToString("X"));
				}
				else
				{
					throw new GWException(Strings.ErrGwClientDllFeatureNotSupported + " (BeginResolveAddr)");
				}
			}
		}

		public void EndResolveAddress(IAsyncResult asyncResult)
		{
			EnumDevicesAsyncResult result;

			lock (this)
			{
				//No pending resolve request.
				if (_enumDevicesAsyncResult == null)
				{
					return;
				}

				//store the enumDevicesAsyncResult in the local variable result
				result = _enumDevicesAsyncResult;
				//reset the actual enumDevicesAsyncResult
				_enumDevicesAsyncResult = null;
			}

			//if the request is not completed wait until it will be.
			if (result.IsCompleted == false)
			{
				ActiveWait(result);
			}
			
			lock (this)
			{
				//if the asyncResult has a waithandle close it, because it is not needed any more.
				if (result.HasWaitHandle)
				{
					result.AsyncWaitHandle.Close();
				}
			}
		}

		internal void ResolveBlockDriverAddressAsyncCallback(ref ASYNCRESULT pAsyncRes)
		{
			EnumDevicesAsyncResult result = null;
			try
			{
				lock (this)
				{
					//Released unmanaged memory by the GC. 
					CallbackAdministrator.DeRegisterGcHandle(pAsyncRes.pfCallback);

					result = _enumDevicesAsyncResult;
				}

				if (result != null)
				{					
					//Create a sync result by processing the async result instance passed by the parameter of this function.
					ERROR eRet = (ERROR)GatewayClientDll.EndResolveBlockDriverAddress(ref pAsyncRes);
					
					//If no device was found, a timeout may occur. We treat timeout errors like ERROR.Ok.
					if (eRet == ERROR.Timeout)
					{
						eRet = ERROR.Ok;
					}

					//We only have 1 result (no-multiple results)
					result.IsCompleted = true;

					//Set the result as completed. This indicates waiting thread(s), that the request has terminated. 
					result.SetWaitHandle();

					//invoke async completed callback instead of explicitly calling EndResolveBlockDriverAddress (which is not guarantueed to be called)
					if (result.AsyncCallback != null)
					{
						SystemInstances.Engine.InvokeInPrimaryThread(result.AsyncCallback, new object[] { result }, true);
					}
				}
			}
			catch(System.Exception ex)
			{
				Debug.Fail(ex.ToString());
			}
		}

		internal void ResolveAddressAsyncCallback(ref ASYNCRESULT pAsyncRes)
		{
			EnumDevicesAsyncResult result = null;
			try
			{
				lock (this)
				{
					//Released unmanaged memory by the GC. 
					CallbackAdministrator.DeRegisterGcHandle(pAsyncRes.pfCallback);

					result = _enumDevicesAsyncResult;
				}

				if (result != null)
				{					
					//Create a sync result by processing the async result instance passed by the parameter of this function.
					ERROR eRet = (ERROR)GatewayClientDll.EndResolveAddress(ref pAsyncRes);
					
					//If no device was found, a timeout may occur. We treat timeout errors like ERROR.Ok.
					if (eRet == ERROR.Timeout)
					{
						eRet = ERROR.Ok;
					}

					//We only have 1 result (no-multiple results)
					result.IsCompleted = true;

					//Set the result as completed. This indicates waiting thread(s), that the request has terminated. 
					result.SetWaitHandle();

					//invoke async completed callback instead of explicitly calling EndResolveAddress (which is not guarantueed to be called)
					if (result.AsyncCallback != null)
					{
						SystemInstances.Engine.InvokeInPrimaryThread(result.AsyncCallback, new object[] { result }, true);
					}
				}
			}
			catch(System.Exception ex)
			{
				Debug.Fail(ex.ToString());
			}
		}
		#endregion

		#endregion

		#region IGatewayConnection2 Member
		internal DefaultGatewayClient Client
		{
			get
			{
				return _client;
			}
		}

		public IChannel CreateChannel(IDeviceAddress address)
		{
			return new Channel(this, address);
		}

		#endregion
    }
}
