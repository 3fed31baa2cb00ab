/*
 * Presents a GatewayInstance through IGateway2 by forwarding almost every call and property to it,
 * and adds its own connected flag. Connect and BeginConnect set the flag before calling the
 * instance and clear it if the call throws. EndConnect clears it on failure, and Disconnect
 * forwards only while the flag is set. The finalizer disconnects the instance if the wrapper is
 * dropped while still flagged connected. The address-resolution calls throw when no instance is
 * held.
 */
using System;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.OnlineManager
{
	public class GatewayWrapper : IGateway2
	{
		#region IGateway2 Members

		public IGatewayDriver Driver
		{
			get { return _gwInstance.Driver; }
		}


		public Guid GatewayGuid
		{
			get { return _gwInstance.GatewayGuid; }
		}

		public string DriverName
		{
			get { return _gwInstance.DriverName; }
		}

		public string Name
		{
			get { return _gwInstance.Name; }
			set { _gwInstance.Name = value; }
		}

		public System.Guid DriverGuid
		{
			get { return _gwInstance.DriverGuid; }
			set { _gwInstance.DriverGuid = value; }
		}

		public PELTELOR.ElreVia.Core.Online.IGatewayParams DriverParameters
		{
			get { return _gwInstance.DriverParameters; }
			set { _gwInstance.DriverParameters = value; }
		}

		#endregion

		#region implement IGateway4Wrapper

		public bool Matches(System.Guid guidDriver, PELTELOR.ElreVia.Core.Online.IGatewayParams parameters)
		{
			return _gwInstance.Matches(guidDriver, parameters);
		}

		public void Connect()
		{
			try
			{
				// The flag is set before the call and rolled back by the catch, so a throwing
				// Connect leaves IsConnected false and the exception still reaches the caller.
				_bConnected = true;
				_gwInstance.Connect();
			}
			catch
			{
				_bConnected = false;
				throw;
			}
		}

		public System.IAsyncResult BeginConnect(System.AsyncCallback callback, object state)
		{
			try
			{
				// The flag is set as soon as the asynchronous connect starts, and only a failure
				// here or in EndConnect clears it again, so IsConnected is already true while the
				// connect is still pending.
				_bConnected = true;
				return _gwInstance.BeginConnect(callback, state);
			}
			catch
			{
				_bConnected = false;
				throw;
			}
		}

		public void EndConnect(System.IAsyncResult asyncResult)
		{
			try
			{
				_gwInstance.EndConnect(asyncResult);
			}
			catch
			{
				_bConnected = false;
				throw;
			}
		}

		/// <summary>
		/// Reports this wrapper's own flag, not anything read from the instance.
		/// </summary>
		public bool IsConnected
		{
			get { return _bConnected; }
		}

		public void Disconnect()
		{
			// Calling this while not flagged connected never reaches the instance and only
			// triggers Debug.Fail, which acts only in debug builds.
			if (_bConnected)
			{
				_bConnected = false;
				_gwInstance.Disconnect();
			}
			else	// is already disconnected
			{
				System.Diagnostics.Debug.Fail("Call to Disconnect not allowed if not connected");
			}
		}

		public System.IAsyncResult BeginEnumDevices(PELTELOR.ElreVia.Core.Online.EnumDevicesCallback deviceCallback, System.AsyncCallback asyncCallback, object state)
		{
			return _gwInstance.BeginEnumDevices(deviceCallback, asyncCallback, state);
		}

		public void EndEnumDevices(System.IAsyncResult asyncResult)
		{
			_gwInstance.EndEnumDevices(asyncResult);
		}

		public ITargetDescription[] GetCachedDevices()
		{
			return _gwInstance.GetCachedDevices();
		}

		public void AddDeviceToCache(ITargetDescription device)
		{
			_gwInstance.AddDeviceToCache(device);
		}

		public void RemoveDeviceFromCache(ITargetDescription device)
		{
			_gwInstance.RemoveDeviceFromCache(device);
		}

		public void ClearDeviceCache()
		{
			_gwInstance.ClearDeviceCache();
		}

		#endregion

		/// <summary>
		/// Only code in this assembly can create a wrapper; the flag starts false, so IsConnected
		/// stays false until a connect call.
		/// </summary>
		internal GatewayWrapper(GatewayInstance instance)
		{
			_gwInstance = instance;
		}

		#region attribute
		private GatewayInstance _gwInstance = null;
		private bool _bConnected;
		#endregion attribute

		#region additional member

		/// <summary>
		/// Runs on the finalizer thread once the wrapper is unreachable, so an instance still
		/// flagged connected gets its Disconnect call from that thread.
		/// </summary>
		~GatewayWrapper()
		{
			// Die Gateway Verbindung wird abgebaut, wenn das Objekt nicht mehr referenziert wird.
			if (_bConnected)
				if (_gwInstance != null)
					_gwInstance.Disconnect();

			_bConnected = false;
		}

		/// <summary>
		/// Der dem GatewayWrapper gehörende GatewayInstance
		/// </summary>
		internal GatewayInstance Instance { get { return _gwInstance; } }

		#endregion additional member
		
		#region IGateway2 Members

		public System.IAsyncResult BeginResolveBlockDriverAddress(BlockDriverType blkDrvType, byte byBlkDrvFlags, byte byAddrBitLength, byte[] byAddress, EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state)
		{
			// With no instance held, the call throws a plain Exception carrying the not-supported
			// message; the other three resolve methods follow the same pattern.
			if (_gwInstance != null)
				return ((IGateway2)_gwInstance).BeginResolveBlockDriverAddress(blkDrvType, byBlkDrvFlags, byAddrBitLength, byAddress,
					deviceCallback, (AsyncCallback)asyncCallback, state);

			throw new Exception(PELTELOR.ElreVia.OnlineManager.Strings.ErrNotSupported);
		}

		public void EndResolveBlockDriverAddress(System.IAsyncResult asyncResult)
		{
			if (_gwInstance != null)
			{
				((IGateway2)_gwInstance).EndResolveBlockDriverAddress(asyncResult);
				return;
			}

			throw new Exception(PELTELOR.ElreVia.OnlineManager.Strings.ErrNotSupported);
		}

		public IAsyncResult BeginResolveAddress(byte byAddrComponentLength, byte[] byAddress, EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state)
		{
			if (_gwInstance != null)
				return ((IGateway2)_gwInstance).BeginResolveAddress(byAddrComponentLength,
					byAddress, deviceCallback, (AsyncCallback)asyncCallback, state);


			throw new Exception(PELTELOR.ElreVia.OnlineManager.Strings.ErrNotSupported);
		}

		public void EndResolveAddress(IAsyncResult asyncResult)
		{
			if (_gwInstance != null)
			{
				((IGateway2)_gwInstance).EndResolveAddress(asyncResult);
				return;
			}

			throw new Exception(PELTELOR.ElreVia.OnlineManager.Strings.ErrNotSupported);
		}

		public GatewayFlags Flags
		{
			get
			{
				return _gwInstance.Flags;
			}
			set
			{
				_gwInstance.Flags = value;
			}
		}

		#endregion
	}
}
