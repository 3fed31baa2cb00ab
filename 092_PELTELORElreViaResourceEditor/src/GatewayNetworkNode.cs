/// <summary>
/// NetworkNode for IGateway Interface
/// </summary>
/// <since>3.3.0.0</since>
///
using System;
using System.Drawing;
using System.Collections;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ResourceEditor
{
	public class GatewayNetworkNode : NetworkNode
	{
		/// <summary>
		/// Configured gateway used for the name, the property table and the online check.
		/// </summary>
		private IGateway _gateway;
		/// <summary>
		/// Separate instance fetched by name for a scan; it is non-null exactly while a scan runs,
		/// which NetworkScanInProgress reports, and it doubles as async state so callbacks from
		/// other enumerations can be told apart.
		/// </summary>
		private IGateway _gatewayForEnumDevices;
		private IAsyncResult _asyncResForEnumDevices;
		private DeviceCallbackHandler _deviceCallback;
		private NetworkScanAsyncResult _networkScanAsyncResult;
		/// <summary>
		/// Together with _dtLastConnectComplete, this limits BeginUpdateOnlineState to one connect
		/// at a time and to at most one start per second after the last completion.
		/// </summary>
		private bool _bUpdatingOnlineState;
		private DateTime _dtLastConnectComplete = new DateTime(0);

		public GatewayNetworkNode(IGateway gateway)
		{
			_gateway = gateway;
		}

		public override string Name
		{
			get
			{
				return _gateway.Name;
			}
		}

		public override string GetNodeAddress()
		{
			return _gateway.Name;
		}

		public override string TreeString
		{
			get
			{
				if(NetworkScanInProgress)
					return Name + " (" + SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "GWScanningLabel") + ")";
				else
					return Name;
			}
		}

		public IGateway Gateway
		{
			get { return _gateway; }
		}

		public override bool CanAddChildNode(NetworkNode node)
		{
			return node is DeviceNetworkNode;
		}

		public override void FillPropertyTable(IDictionary dictionary)
		{
			dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "PropertyName")] = Name;
			dictionary[SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "PropertyDriver")] = _gateway.DriverName;
			// Driver parameters are listed only when both the driver and the parameters exist;
			// each entry is keyed by its description's Name and looked up by its Id.
			IGatewayDriver driver = SystemInstances.OnlineMgr.GetGatewayDriver(_gateway.DriverGuid);
			IGatewayParams parameters = _gateway.DriverParameters;
			if((driver != null) && (parameters != null))
			{
				IGatewayParamDescription[] paramDescs = driver.GetParameterDescriptions();
				foreach(IGatewayParamDescription desc in paramDescs)
				{
					dictionary[desc.Name] = (parameters[desc.Id]).ToString();
				}
			}
		}

		public override NetworkNodeData GetNodeData()
		{
			return new NetworkNodeData(TreeString, TreeString, FontStyle.Regular, ImageIndex);
		}

		/// <summary>
		/// Gateways have no device address of their own, so the search starts at each device child
		/// and returns the first match.
		/// </summary>
		public DeviceNetworkNode FindDevice(IDeviceAddress address)
		{
			foreach(DeviceNetworkNode node in _children)
			{
				DeviceNetworkNode deviceNode = node.FindDevice(address);
				if(deviceNode != null)
					return deviceNode;
			}

			return null;
		}

		/// <summary>
		/// Returns the first child subtree's closest ancestor, or null when none of the direct
		/// device children is an ancestor.
		/// </summary>
		public DeviceNetworkNode FindClosestAncestor(IDeviceAddress addrNode)
		{
			foreach(DeviceNetworkNode node in _children)
			{
				DeviceNetworkNode deviceNode = node.FindClosestAncestor(addrNode);
				if(deviceNode != null)
					return deviceNode;
			}

			return null;
		}

		public bool NetworkScanInProgress
		{
			get { return _gatewayForEnumDevices != null; }
		}

		/// <summary>
		/// Starts a two-stage scan: connect the scanning gateway, then enumerate devices from
		/// ConnectForNetworkScanComplete. Found devices go to deviceCallback, and callback fires
		/// when enumeration ends. The caller must then call EndNetworkScan, which clears the state
		/// so that another scan can start.
		/// </summary>
		public IAsyncResult BeginNetworkScan(DeviceCallbackHandler deviceCallback,
		                                     AsyncCallback callback, object state)
		{
			if(NetworkScanInProgress)
				throw new InvalidOperationException("Network scan in progress");

			_gatewayForEnumDevices = SystemInstances.OnlineMgr.GetGateway(_gateway.Name);
			System.Diagnostics.Debug.Assert(_gatewayForEnumDevices != null);

			try
			{
				_networkScanAsyncResult = new NetworkScanAsyncResult(state, callback);
				_deviceCallback = deviceCallback;
				IAsyncResult asyncRes = _gatewayForEnumDevices.BeginConnect(
					new AsyncCallback(ConnectForNetworkScanComplete), this);

				// On a synchronous connect the follow-up runs here with bSynchronousCall true, and
				// the one-argument callback skips it, so it runs once.
				if(asyncRes.CompletedSynchronously)
					ConnectForNetworkScanComplete(asyncRes, true);

				return _networkScanAsyncResult;
			}
			catch
			{
				// Any failure, including one rethrown from a synchronous
				// ConnectForNetworkScanComplete, resets the scan state and releases the wait
				// handle so NetworkScanInProgress reads false again.
				_gatewayForEnumDevices = null;
				_deviceCallback = null;
				if (_networkScanAsyncResult != null)
					_networkScanAsyncResult.AsyncWaitHandle.Close();
				_networkScanAsyncResult = null;
				throw;
			}
		}

		public void EndNetworkScan(IAsyncResult asyncRes)
		{
			// Must receive the result that BeginNetworkScan returned; this is checked only in
			// debug builds.
			Debug.Assert(asyncRes == _networkScanAsyncResult);

			try
			{
				if (_gatewayForEnumDevices != null)
				{
					// Ends the enumeration if one was started, then disconnects the scanning
					// gateway.
					if (_asyncResForEnumDevices != null)
						_gatewayForEnumDevices.EndEnumDevices(_asyncResForEnumDevices);
					if (_gatewayForEnumDevices.IsConnected)
						_gatewayForEnumDevices.Disconnect();
				}
				// An error recorded by the asynchronous connect path surfaces here, wrapped with
				// the same message and with the original as inner exception.
				Exception exScan = _networkScanAsyncResult.ScanException;
                if (exScan != null)
                {
                    throw new Exception(exScan.Message,exScan);
                }
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex);
				if(_gatewayForEnumDevices.IsConnected)
					_gatewayForEnumDevices.Disconnect();
				throw;
			}
			finally
			{
				// Runs on both success and failure, so after EndNetworkScan the node is ready for
				// another BeginNetworkScan.
				_gatewayForEnumDevices = null;
				_deviceCallback = null;
				_asyncResForEnumDevices = null;
				if (_networkScanAsyncResult != null)
					_networkScanAsyncResult.AsyncWaitHandle.Close();
				_networkScanAsyncResult = null;
			}
		}

		private void ConnectForNetworkScanComplete(IAsyncResult asyncResult)
		{
			// Synchronous completions are handled by BeginNetworkScan itself, and returning here
			// keeps the follow-up from running twice.
			if(asyncResult.CompletedSynchronously)
				return;
			ConnectForNetworkScanComplete(asyncResult, false);
		}

		private void ConnectForNetworkScanComplete(IAsyncResult asyncResult,
		                                           bool bSynchronousCall)
		{
			if(_gatewayForEnumDevices == null)
			{
				Debug.Fail("No gateway");
				return;
			}

			try
			{
				_gatewayForEnumDevices.EndConnect(asyncResult);

				// The scanning gateway is passed as async state, and DeviceCallback and
				// EnumDevicesComplete compare against it to drop callbacks that belong to another
				// scan.
				_asyncResForEnumDevices = _gatewayForEnumDevices.BeginEnumDevices(
					new EnumDevicesCallback(DeviceCallback),
					new AsyncCallback(EnumDevicesComplete),
					_gatewayForEnumDevices);
				
				// If enumeration finished at once, the scan is marked complete here, carrying the
				// synchronous flag of the connect.
				if(_asyncResForEnumDevices.CompletedSynchronously)
					_networkScanAsyncResult.SetComplete(bSynchronousCall, null);
			}
			catch(Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(ex);
				// On the synchronous path the caller is still inside BeginNetworkScan, so the
				// state is cleared and the exception is rethrown to it. Otherwise the error is
				// stored in the scan result and the caller's callback runs, and anything that
				// callback throws is swallowed.
				if(bSynchronousCall)
				{
					if(_gatewayForEnumDevices.IsConnected)
						_gatewayForEnumDevices.Disconnect();
					_gatewayForEnumDevices = null;
					_deviceCallback = null;
					_asyncResForEnumDevices = null;
					_networkScanAsyncResult.AsyncWaitHandle.Close();
					_networkScanAsyncResult = null;
					throw;
				}
				else
				{
					try
					{
						_networkScanAsyncResult.SetComplete(false, ex);
						if(_networkScanAsyncResult.Callback != null)
							_networkScanAsyncResult.Callback(_networkScanAsyncResult);
					}
					catch
					{
					}
				}
			}
		}

		private void DeviceCallback(ITargetDescription devDesc, IAsyncResult asyncRes)
		{
			// Ignores devices from any enumeration other than the current scan, for example one
			// reported after EndNetworkScan reset _gatewayForEnumDevices to null.
			if(asyncRes.AsyncState != _gatewayForEnumDevices)
				return;
			if(_asyncResForEnumDevices != null && asyncRes != _asyncResForEnumDevices)
			{
				Debug.Fail("Unexpected callback");
				return;
			}

			// Forwards the device description together with this gateway node as the second
			// argument.
			if(_deviceCallback != null)
				_deviceCallback(devDesc,this);
		}

		private void EnumDevicesComplete(IAsyncResult asyncRes)
		{
			if(asyncRes.AsyncState != _gatewayForEnumDevices)
				return;
			Debug.Assert(_networkScanAsyncResult != null);

			// Marks the scan complete and signals the wait handle before calling the caller's
			// callback, so EndNetworkScan called from that callback sees a finished result;
			// callback exceptions only fail in debug builds.
			_networkScanAsyncResult.SetComplete(false, null);
			try
			{
				if(_networkScanAsyncResult.Callback != null)
					_networkScanAsyncResult.Callback(_networkScanAsyncResult);
			}
			catch(Exception ex)
			{
				Debug.Fail(ex.ToString());
			}
		}

		#region NetworkScanAsyncResult class

		/// <summary>
		/// This class is used to return an IAsyncResult out of BeginNetworkScan.
		/// </summary>
		private class NetworkScanAsyncResult : IAsyncResult
		{
			private object _state;
			private bool _bCompleted ;
			private bool _bCompletedSynchronously;
			/// <summary>
			/// Manual-reset, so every waiter is released once SetComplete sets it; EndNetworkScan
			/// and the failure paths close it.
			/// </summary>
			private System.Threading.ManualResetEvent _waitHandle;
			private AsyncCallback _callback;
			private Exception _scanException;

			public NetworkScanAsyncResult(object state, AsyncCallback callback)
			{
				_state = state;
				_bCompleted = false;
				_bCompletedSynchronously = false;
				_waitHandle = new System.Threading.ManualResetEvent(false);
				_callback = callback;
			}

			public void SetComplete(bool bSynchronous, Exception ex)
			{
				// Stores the error before signaling, so a thread woken by the wait handle already
				// finds ScanException set.
				_scanException = ex;
				_bCompleted = true;
				_bCompletedSynchronously = bSynchronous;
				_waitHandle.Set();
			}

			public AsyncCallback Callback
			{
				get { return _callback; }
			}
			
			public Exception ScanException
			{
				get { return _scanException; }
			}

			#region IAsyncResult Members

			public object AsyncState
			{
				get 
				{
					return _state;
				}
			}

			public bool CompletedSynchronously
			{
				get
				{
					return _bCompletedSynchronously;
				}
			}

			public System.Threading.WaitHandle AsyncWaitHandle
			{
				get
				{
					return _waitHandle;
				}
			}

			public bool IsCompleted
			{
				get
				{
					return _bCompleted;
				}
			}

			#endregion
		}
		#endregion
		#region OnlineState Members

		internal int ImageIndex
		{
			get
			{
				// Maps the inherited OnlineState to gateway images; an unknown value falls back to
				// the don't-know image after a debug failure.
				switch (OnlineState)
				{
					case OnlineState.DontKnow:
						return ResourceEditorForm.IMAGE_GATEWAY_DONTKNOW;
					case OnlineState.Offline:
						return ResourceEditorForm.IMAGE_GATEWAY_OFFLINE;
					case OnlineState.Online:
						return ResourceEditorForm.IMAGE_GATEWAY_ONLINE;
					default:
						Debug.Fail("Unknown OnlineState");
						return ResourceEditorForm.IMAGE_GATEWAY_DONTKNOW;
				}
			}
		}

		public override IAsyncResult BeginUpdateOnlineState(AsyncCallback callback, object state)
		{
			try
			{
				// Returns null while a check is still running or when less than one second has
				// passed since the last one ended. For example, 0.6 s after completion gives null,
				// while 1.2 s starts a new connect.
				if (_bUpdatingOnlineState == false)
				{
					TimeSpan ts = DateTime.Now.Subtract (_dtLastConnectComplete);
					if (ts.TotalSeconds >= 1)
					{
						_bUpdatingOnlineState = true;
						return _gateway.BeginConnect(callback, state);				
					}
				}
			}
			catch (Exception )
			{
				// A connect that throws at once becomes a ConnectFailedAsyncRes, which
				// EndUpdateOnlineState reads as Offline.
				return new ConnectFailedAsyncRes(state);
			}
			
			return null;
		}

		public override OnlineState EndUpdateOnlineState(IAsyncResult asyncResult)
		{
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");

			try
			{
				// Online is set only after EndConnect succeeds, and the gateway is disconnected
				// right away; any exception yields Offline.
				if (asyncResult is ConnectFailedAsyncRes)
				{
					base.OnlineState = OnlineState.Offline;
				}
				else
				{
					_gateway.EndConnect(asyncResult);
					_gateway.Disconnect();
					OnlineState = OnlineState.Online;
				}
			}		
			catch(Exception)
			{
				OnlineState = OnlineState.Offline;
			}
			finally
			{
				// Clears the busy flag and stamps the time from which the one-second limit in
				// BeginUpdateOnlineState is measured.
				_bUpdatingOnlineState = false;
				_dtLastConnectComplete = DateTime.Now;
			}
			
			return OnlineState;
		}
		#endregion

	}
}
