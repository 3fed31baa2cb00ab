using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.CodeMeter;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region [Class] GatewayInstance
	
	/// <summary>
	/// Instanz eines Gateways bzw. Konfigurationsdatensatz.
	/// Stellt eine Erweiterung von <see cref="PELTELOR.ElreVia.Core.Online.IGateway2"/>.
	/// Implementiert die Schnittstelle <see cref="PELTELOR.ElreVia.Core.Objects.IGenericObject"/>.
	/// </summary>
	[TypeGuid( "{E9E823C7-C4AB-4e1d-9D15-F2E9B8B9336F}" )]
	[StorageVersion( "3.3.0.0" )]
	public class GatewayInstance : GenericObject2, IGateway2, IGateway
	{

		#region Data

		internal delegate void GatewayRenamedEventHandler( object sender, GatewayRenamedEventArgs e );
		
		#region CriticalSection
		/// <summary>
		/// Maintains thread synchronized access to connection state.
		/// </summary>
		private object _mutexConnection = new Object();

		/// <summary>
		/// Maintains a list of all objects that are waiting for the command Connect to finish.
		/// </summary>
		private LList<AsyncConnectResult> _pendingConnectResults = new LList<AsyncConnectResult>();

		/// <summary>
		/// Maintains a weak pointer list of all AsyncResult objects that finished the command Connect 
		/// but have not yet been passed to the EndConnect() function. 
		/// </summary>
		private WeakAsyncResultList _finishedConnectResults = new WeakAsyncResultList();

		/// <summary>
		/// The async result of the connect request that is currently running on the connection.
		/// </summary>
		private IAsyncResult _connectAsyncResult;

		/// <summary>
		/// Maintains the status of previous AsyncEnumDevices request. 
		/// If the instance of this class experiences activity this member should be non-null.
		/// </summary>
		private EnumDevicesResult _enumAsyncResult;

		/// <summary>
		/// Increments with every call to <see cref="BeginConnect"/>.
		/// Decrements with every call to <see cref="Disconnect"/>.
		/// </summary>
		private Int32 _nConnectionCounter;
		
		/// <summary>
		/// If the instance of this class experiences activity this member should be non-null.
		/// </summary>
		private IGatewayConnection _connection;

		/// <summary>
		/// Maintains the flags of this gateway.
		/// </summary>
		private GatewayFlags _flags;
		#endregion


		/// <summary>
		/// Maintains the list of cached devices. Cached devices can be marked as locked.
		/// </summary>
		[StorageVersion( "3.3.0.0" )]
		[StorageSaveAsNonGenericCollection( "3.3.0.0-3.5.0.255" )]
		[DefaultSerialization( "DeviceCache" )]
		private LList<ITargetDescription> _deviceCache = new LList<ITargetDescription>();
		
		/// <summary>
		/// The guid of this instance. If it is empty after deserialization, 
		/// AfterDeserialize() replaces it by a new guid.
		/// </summary>
		[StorageVersion( "3.3.0.0" )]
		[DefaultSerialization( "Guid" )]
		private Guid _gatewayGuid;

		/// <summary>
		/// Maintains the Name.
		/// </summary>
		[DefaultSerialization( "Name" )]
		[StorageVersion( "3.3.0.0" )]
		private string _stName = "";

		/// <summary>
		/// Maintains the DriverGuid.
		/// </summary>
		[StorageVersion( "3.3.0.0" )]
		[DefaultSerialization( "DriverGuid" )]
		private Guid _guidDriver = Guid.Empty;
		
		/// <summary>
		/// Maintains the gateway driver parameters of the driver.
		/// </summary>
		[DefaultSerialization( "DriverParams" )]
		[StorageVersion( "3.3.0.0" )]
		private IGatewayParams _paramsDriver;

		/// <summary>
		/// A cache for the driver name. If the driver is not known, we don't get a name!
		/// </summary>
		[DefaultSerialization( "DriverName" )]
		[StorageVersion( "3.3.0.0" )]
		private string _stDriverName = "";

		#endregion

		#region Constructors

		/// <summary>
		/// Creates an empty gateway instance.
		/// </summary>
		public GatewayInstance()
		{
			// These setters raise GatewayChanged and, for the name, GatewayRenamed before anyone
			// can be subscribed.
			Name = "";
			DriverGuid = Guid.Empty;
			DriverParameters = new GatewayParams();
			_gatewayGuid = Guid.Empty;
		}

		/// <summary>
		/// Creates a gateway instance with the given guid, name, driver and driver parameters.
		/// </summary>
		internal GatewayInstance( Guid guid, string stName, Guid guidDriver, IGatewayParams paramsDriver )
		{
			Name = stName;
			DriverGuid = guidDriver;
			DriverParameters = paramsDriver;
			_gatewayGuid = guid;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the Name of this GatewayInstance.
		/// </summary>
		public string Name
		{
			get { return _stName; }
			set
			{
				// The event args are built before the assignment so that GatewayRenamed receives
				// the old name. GatewayChanged is raised first, then GatewayRenamed, even when the
				// new name equals the old one.
				GatewayRenamedEventArgs args = new GatewayRenamedEventArgs( this, _stName );
				_stName = value;
				RaiseGatewayChanged();
				if ( GatewayRenamed != null )
					GatewayRenamed( this, args );
			}
		}

		/// <summary>
		/// @See IGateway2.GatewayGuid
		/// </summary>
		public Guid GatewayGuid
		{
			get { return _gatewayGuid; }
		}

		/// <summary>
		/// @See IGateway2.Driver
		/// </summary>
		public IGatewayDriver Driver
		{
			get { return SystemInstances.OnlineMgr.GetGatewayDriver( DriverGuid ); }
		}

		/// <summary>
		/// @See IGateway2.DriverName
		/// </summary>
		public string DriverName
		{
			get { return _stDriverName; }
		}

		/// <summary>
		/// @See IGateway2.DriverGuid
		/// </summary>
		public Guid DriverGuid
		{
			get { return _guidDriver; }
			set 
			{ 
				// Assigning the same guid does nothing and raises no event.
				if( _guidDriver.Equals( value ) )
					return;
				
				_guidDriver = value;
				// The driver name is looked up once and cached for storage. An unknown driver
				// leaves the name empty.
				IGatewayDriver driver = SystemInstances.OnlineMgr.GetGatewayDriver( _guidDriver );
				if ( driver == null )
				{
					Debug.Fail( "Setting _guidDriver to a guid of an unknown gateway driver" );
					_stDriverName = "";
				}
				else
				{
					_stDriverName = driver.Name;
				}
				RaiseGatewayChanged();
			}
		}

		/// <summary>
		///  @See IGateway2.DriverParameters
		/// </summary>
		public IGatewayParams DriverParameters
		{
			// Copies are returned and stored, so callers cannot change the stored parameters in
			// place. Changes take effect only when assigned back. A null value throws on Clone.
			get { return (IGatewayParams)_paramsDriver.Clone(); }
			set
			{
				_paramsDriver = (IGatewayParams)value.Clone();
				RaiseGatewayChanged();
			}
		}

		/// <summary>
		/// Gets or sets the flags of this gateway.
		/// </summary>
		public GatewayFlags Flags
		{
			get { return _flags; }
			set
			{
				_flags = value;
				RaiseGatewayChanged();
			}
		}

		#endregion

		/// <summary>
		/// Determines whether the specified parameters match the parameters of this gateway.
		/// </summary>
		/// <param name="guidDriver">Guid of the driver.</param>
		/// <param name="parameters">The parameters that shall be compared with the parameters of this gateway.</param>
		/// <returns>true if the driver and the driver parameters of this gateway matches guidDriver and parameters, false if not.</returns>
		public bool Matches( Guid guidDriver, IGatewayParams parameters )
		{
			// Compares against the stored parameters through their Equals. Passing null throws.
			return guidDriver.Equals( _guidDriver ) && parameters.Equals( _paramsDriver );
		}

		/// <summary>
		/// Connects the Gateway with the underlying target system.
		/// </summary>
		public void Connect()
		{
			// A synchronous wrapper. EndConnect pumps window messages while it waits, with the
			// connect timeout applied.
			IAsyncResult result = BeginConnect(null, null);
			EndConnect( result );
		}

		/// <summary>
		/// @See IGateway2.BeginConnect
		/// </summary>
		public IAsyncResult BeginConnect( AsyncCallback callback, object state )
		{
			// The result object is created before the lock, so every path below hands back this
			// same instance. Callers must pass it to EndConnect.
			AsyncConnectResult result = new AsyncConnectResult( callback, state );
			lock ( _mutexConnection )
			{
				// Connections are reference counted. Each BeginConnect that reaches here adds one
				// user, and the connection is torn down only when Disconnect brings the count back
				// to zero.
				if ( _connection != null )
				{
					_nConnectionCounter++;
					if ( _connection.IsConnected )
					{
						// A connection was set up before.
						// Consider the pending request as completed.
						_finishedConnectResults.AddResult( result );
						result.SetCompleted( true, null );
						return result;
					}
					else _pendingConnectResults.Add( result );
				}
				else
				{
					try
					{
						// The first user of a new connection sets the count to 1. The catch below
						// undoes this and drops the connection if setup throws.
						_nConnectionCounter = 1;

						IGatewayDriver driver = OnlineUtility.OnlineManager.GatewayClientManager.GetDriver( _guidDriver );
						IGatewayClient gw = OnlineUtility.OnlineManager.GatewayClientManager.GetClientForDriver( _guidDriver );
						if( driver == null || gw == null )
							throw new InvalidOnlineConfigException( "Unknown gateway driver" );
						_connection = gw.CreateConnection( driver, _paramsDriver );
						
						// The result is queued before the connection's BeginConnect, so a
						// completion reported through ConnectCallback can find it.
						_pendingConnectResults.Add( result );
						IAsyncResult asyncResult = _connection.BeginConnect( ConnectCallback, this );
						// On synchronous completion the connection's EndConnect runs here instead
						// of in ConnectCallback. Its exception is stored in the result rather than
						// thrown, and EndConnect raises it later.
						if ( asyncResult.CompletedSynchronously )
						{
							_pendingConnectResults.Remove( result );
							try
							{
								_connection.EndConnect( asyncResult );
								result.SetCompleted( true, null );
							}
							catch ( Exception ex )
							{
								result.SetCompleted( true, ex );
							}
							_finishedConnectResults.AddResult( result );
						}
						_connectAsyncResult = asyncResult;
					}
					catch
					{
						_pendingConnectResults.Remove( result );
						_nConnectionCounter--;
						_connection = null;
						throw;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// @See IGateway2.EndConnect
		/// </summary>
		public void EndConnect( IAsyncResult asyncResult )
		{
			AsyncConnectResult aResult = asyncResult as AsyncConnectResult;
			if ( aResult == null )
			{
				string st = "Type mismatch: The provided asyncResult was not returned by a previous call to BeginConnect";
				Debug.Fail( st );
				throw new ArgumentException( st );
			}
			// Only results handed out by this instance's BeginConnect are accepted. Ending the
			// same result twice fails here, because the first EndConnect removes it from both
			// lists.
			lock ( _mutexConnection )
				if ( !_pendingConnectResults.Contains( aResult ) && !_finishedConnectResults.ContainsResult( aResult ) )
				{
					string st = "The provided asyncResult does not match any pending BeginConnect request.";
					Debug.Fail( st );
					throw new ArgumentException( st );
				}

			if ( _connection == null )
			{
				_nConnectionCounter--;
				throw new GWNotConnectedException( Strings.GatewayNotConnected );
			}

			// Wait for the connect job to finish:
			int connectTimeout = 120;
			if ( _connection.Driver is IGatewayDriver2 )
			{
				connectTimeout = ( ( IGatewayDriver2 ) _connection.Driver ).ConnectionTimeoutSeconds;
				if ( connectTimeout < 40 )
					connectTimeout = 120;
			}
			// On timeout the request stays in its list and this call throws. The stored connect
			// exception is thrown if there is one, otherwise GWNotConnectedException.
			if ( !ActiveWaitWithTimeout( aResult, connectTimeout ) )
			{
				if ( aResult.Result == null )
				{
					throw new GWNotConnectedException( Strings.GatewayNotConnected );
				}
				else
					throw aResult.Result;
			}

			lock ( _mutexConnection )
			{
				Debug.Assert( !_pendingConnectResults.Contains( aResult ) );
				Debug.Assert( _finishedConnectResults.ContainsResult( aResult ) );
				_finishedConnectResults.RemoveResult( aResult );
				// _connectAsyncResult is cleared only once no finished result is still alive, so
				// ConnectCallback ignores later completions.
				if ( _finishedConnectResults.IsEmpty )
					_connectAsyncResult = null;
			
				// The wait handle is closed here, so the result must not be waited on after
				// EndConnect returns.
				aResult.AsyncWaitHandle.Close();
				if ( aResult.Result != null )
				{
					// An exception occurred while trying to connect to the server.
					_connection = null;

					_nConnectionCounter--;
					throw aResult.Result;
				}
			}

		}

		/// <summary>
		/// @See IGateway.IsConnected
		/// </summary>
		public bool IsConnected
		{
			get 
			{ 
				lock ( _mutexConnection )
				{
					// Counts as connected only when a connection exists and reports itself
					// connected.
					return _connection != null && _connection.IsConnected;
				}
			}
		}

		/// <summary>
		/// @See IGateway2.Disconnect
		/// </summary>
		public void Disconnect()
		{
			lock ( _mutexConnection )
			{
				// Every successful connect must be paired with exactly one Disconnect. Teardown
				// happens only when the count reaches zero.
				_nConnectionCounter--;
				// We cannot use _connection.DisconnectedAbruptly as a disconnect condition here,
				// because this flag is not synchronized right at the moment.
				if ( _nConnectionCounter == 0 && _connection != null )
				{
					IAsyncResult asyncResult = _connection.BeginDisconnect( null, null );
					_connection.EndDisconnect( asyncResult );
					_connection = null;
				}
			}
		}

		/// <summary>
		/// @See IGateway2.BeginEnumDevices
		/// </summary>
		public IAsyncResult BeginEnumDevices( EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state )
		{
			lock ( _mutexConnection )
			{
				if ( _connection == null || !_connection.IsConnected )
					throw new GWNotConnectedException( "No connection to gateway" );
				// Enumeration and both address resolutions share the single _enumAsyncResult slot,
				// so only one of them can run at a time.
				if ( _enumAsyncResult != null )
					throw new GWNumRequestsException( "Cannot handle more then one enum devices request at a time" );
					
				EnumDevicesResult result = new EnumDevicesResult( deviceCallback, state, this, asyncCallback );
				_enumAsyncResult = result;
				result.AsyncResult = _connection.BeginEnumDevices( DeviceCallback, EnumDevicesAsyncCallback, null );
				// Synchronous completion is treated as failure. The connection's request is ended
				// and GWException is thrown.
				if ( result.AsyncResult.CompletedSynchronously )
				{
					_enumAsyncResult = null;
					_connection.EndEnumDevices( result.AsyncResult );
					throw new GWException( "Enum devices failed." );
				}

				return _enumAsyncResult;
			}

		}

		private void DeviceCallback( ITargetDescription devDesc, IAsyncResult asyncRes )
		{
			EnumDevicesResult result;
			lock ( _mutexConnection )
			{
				// The slot is read under the lock, and the device callback is invoked outside it,
				// on the primary thread. The callback receives the device and this gateway's
				// result object.
				result = _enumAsyncResult;
			}
			if ( result != null )
				SystemInstances.Engine.InvokeInPrimaryThread( result.EnumCallback, new object[] { devDesc, result }, true );
		}

		/// <summary>
		/// @See IGateway2.EndEnumDevices
		/// </summary>
		public void EndEnumDevices( IAsyncResult asyncResult )
		{
			EnumDevicesResult result = asyncResult as EnumDevicesResult;
			if ( result == null )
				throw new ArgumentException( "" );
			if ( _enumAsyncResult != asyncResult )
				throw new ArgumentException( "Invalid asyncResult" );
			// Blocks without a timeout until the enumeration completes. The slot is cleared before
			// the stored exception is rethrown, so a new request can start even after a failure.
			result.AsyncWaitHandle.WaitOne();
			_enumAsyncResult = null;
			result.Dispose();
			result.ThrowResultException();
		}
		#region IGateway2 Members


		/// <summary>
		/// @See IGateway2.BeginResolveBlockDriverAddress
		/// </summary>
		public IAsyncResult BeginResolveBlockDriverAddress( BlockDriverType blkDrvType, byte byBlkDrvFlags, byte byAddrBitLength, byte[] byAddress, EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state )
		{
			lock ( _mutexConnection )
			{
				if ( _connection == null || !_connection.IsConnected )
					throw new GWNotConnectedException( "No connection to gateway" );
				if ( _enumAsyncResult != null )
					throw new GWNumRequestsException( "Cannot handle more then one enum devices request at a time" );

				// Address resolution needs a connection implementing IGatewayConnection2.
				// Otherwise it is reported as GWNotConnectedException.
				if ( !( _connection is IGatewayConnection2 ) )
					throw new GWNotConnectedException( "Resolving Block Driver Address not possible: IGatewayConnection2 is not implemented" );

				EnumDevicesResult result = new EnumDevicesResult( deviceCallback, state, this, asyncCallback );
				_enumAsyncResult = result;
				result.AsyncResult = ((IGatewayConnection2)_connection).BeginResolveBlockDriverAddress( blkDrvType, byBlkDrvFlags, byAddrBitLength, byAddress, DeviceCallback, EnumDevicesAsyncCallback, null );
				if ( result.AsyncResult.CompletedSynchronously )
				{
					_enumAsyncResult = null;
					((IGatewayConnection2)_connection).EndResolveBlockDriverAddress( result.AsyncResult );
					throw new GWException( "Enum devices failed." );
				}

				return _enumAsyncResult;
			}

		}

		/// <summary>
		/// @See IGateway2.EndResolveBlockDriverAddress
		/// </summary>
		public void EndResolveBlockDriverAddress( IAsyncResult asyncResult )
		{
			EnumDevicesResult result = asyncResult as EnumDevicesResult;
			if ( result == null )
				throw new ArgumentException( "" );
			if ( _enumAsyncResult != asyncResult )
				throw new ArgumentException( "Invalid asyncResult" );
			result.AsyncWaitHandle.WaitOne();
			_enumAsyncResult = null;
			result.Dispose();
			result.ThrowResultException();
		}

		/// <summary>
		/// @See IGateway2.BeginResolveAddress
		/// </summary>
		public IAsyncResult BeginResolveAddress( byte byAddrComponentLength, byte[] byAddress, EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state )
		{
			lock ( _mutexConnection )
			{
				if ( _connection == null || !_connection.IsConnected )
					throw new GWNotConnectedException( "No connection to gateway" );
				if ( _enumAsyncResult != null )
					throw new GWNumRequestsException( "Cannot handle more then one enum devices request at a time" );

				if ( !( _connection is IGatewayConnection2 ) )
					throw new GWNotConnectedException( "Resolving Address not possible: IGatewayConnection2 is not implemented" );

				EnumDevicesResult result = new EnumDevicesResult( deviceCallback, state, this, asyncCallback );
				_enumAsyncResult = result;
				result.AsyncResult = ((IGatewayConnection2)_connection).BeginResolveAddress( byAddrComponentLength, byAddress, DeviceCallback, EnumDevicesAsyncCallback, null );
				if ( result.AsyncResult.CompletedSynchronously )
				{
					_enumAsyncResult = null;
					((IGatewayConnection2)_connection).EndResolveAddress( result.AsyncResult );
					throw new GWException( "Enum devices failed." );
				}

				return _enumAsyncResult;
			}

		}

		/// <summary>
		/// @See IGateway2.EndResolveAddress
		/// </summary>
		public void EndResolveAddress( IAsyncResult asyncResult )
		{
			EnumDevicesResult result = asyncResult as EnumDevicesResult;
			if ( result == null )
				throw new ArgumentException( "" );
			if ( _enumAsyncResult != asyncResult )
				throw new ArgumentException( "Invalid asyncResult" );
			result.AsyncWaitHandle.WaitOne();
			_enumAsyncResult = null;
			result.Dispose();
			result.ThrowResultException();
		}


		/// <summary>
		/// @See IGateway2.BeginEnumDevicesByName
		/// </summary>
		public IAsyncResult BeginEnumDevicesByName( string stNodeName, EnumDevicesCallback deviceCallback, AsyncCallback asyncCallback, object state )
		{
			// Not implemented
			throw new NotImplementedException( "BeginEnumDevicesByName" );
		}

		/// <summary>
		/// @See IGateway2.EndEnumDevicesByName
		/// </summary>
		public void EndEnumDevicesByName( IAsyncResult asyncResult )
		{
			// Not implemented
		}
		#endregion

		#region Callbacks
		internal void ConnectCallback( IAsyncResult asyncResult )
		{
			// While no connect request is recorded, the completion is ignored and pending results
			// stay pending.
			System.Diagnostics.Debug.WriteLine( string.Format( "ConnectCallback: {0}, {1}", Environment.TickCount, this.Name ) );
			lock ( _mutexConnection )
			{
				if ( _connectAsyncResult == null )
					return;

				Exception connectExceptionResult = null;
				try
				{
					// The connection's EndConnect runs once, and its outcome, success or
					// exception, is handed to every waiting request.
					_connection.EndConnect( asyncResult ); 
				}
				catch ( Exception ex )
				{
					connectExceptionResult = ex;
				}

				while ( _pendingConnectResults.Count > 0 )
				{
					AsyncConnectResult pendingResult = _pendingConnectResults[ 0 ];
					_pendingConnectResults.RemoveAt( 0 );
					// Results move to the finished list before completion so that EndConnect can
					// still recognise them as belonging to this gateway.
					_finishedConnectResults.AddResult( pendingResult );
					try
					{
						// "false" marks the request as completed asynchronously. A failure in one
						// request is only logged, so the loop still completes all the others.
						pendingResult.SetCompleted( false, connectExceptionResult );

						if ( pendingResult.Callback != null )
							PELTELOR.ElreVia.Core.SystemInstances.Engine.InvokeInPrimaryThread( pendingResult.Callback, new object[] { pendingResult }, true );
					}
					catch ( Exception ex )
					{
						System.Diagnostics.Debug.WriteLine( "Exception while trying pendingResult.SetCompleted(): " + ex.Message );
						System.Diagnostics.Debug.WriteLine( ex.StackTrace );
					}
				}
			}
		}

		#region [Class] AsyncConnectResult
		internal class AsyncConnectResult : IAsyncResult
		{
			private object _state;
			private bool _bCompleted;
			private bool _bCompletedSynchronously;
			
			private AsyncCallback _callback;
			private System.Threading.ManualResetEvent _event;
			private Exception _exception;

			#region IAsyncResult Members

			public object AsyncState 
			{
				get 
				{
					// All state is read and written under a lock on the result itself. The event
					// is a ManualResetEvent, so once set it stays signalled for every waiter.
					lock ( this )
						return _state; 
				}
			}

			public bool CompletedSynchronously 
			{
				get 
				{
					lock ( this )
						return _bCompletedSynchronously; 
				}
			}

			public System.Threading.WaitHandle AsyncWaitHandle 
			{
				get 
				{
					lock ( this )
						return _event; 
				}
			}

			public bool IsCompleted 
			{
				get 
				{
					lock ( this )
						return _bCompleted; 
				}
			}

			public AsyncConnectResult( AsyncCallback callback, object state ) 
			{ 
				_callback = callback;
				_state = state; 
				_event = new System.Threading.ManualResetEvent( false );
			}

			public void SetCompleted( bool bSynchronously, Exception ex )
			{
				lock ( this )
				{
				_bCompleted = true;
				_bCompletedSynchronously = bSynchronously;
				_exception = ex;
				_event.Set();
				}
			}

			public Exception Result
			{
				get 
				{
					lock ( this )
						return _exception; 
				}
			}

			public AsyncCallback Callback
			{
				get { return _callback; }
			}

			#endregion
		}
		#endregion
		
		internal void EnumDevicesAsyncCallback( IAsyncResult asyncResult )
		{
			try
			{
				lock ( _mutexConnection )
				{
					// Completions arriving after the slot was cleared or the connection dropped
					// are ignored.
					EnumDevicesResult result = _enumAsyncResult;
					if ( result == null || _connection == null )
						return;

					try
					{
						_connection.EndEnumDevices( asyncResult );
						result.SetResult( false, null );
					}
					catch ( Exception ex )
					{
						result.SetResult( false, ex );
					}
					// The caller's AsyncCallback is invoked on the primary thread with the result
					// object.
					if ( result.Callback != null )
						PELTELOR.ElreVia.Core.SystemInstances.Engine.InvokeInPrimaryThread( result.Callback, new object[] { result }, true );
				}
			}
			catch ( Exception e )
			{
				// Exceptions are reported and swallowed, so nothing propagates back into the
				// connection's callback.
				Debug.Fail( e.ToString() );
			}
		}

		internal void EnumDevicesByNameAsyncCallback( ref ASYNCRESULT pAsyncRes )
		{
		}
		#endregion
		
		#region Message channel methods

		/// <summary>
		/// Creates and initializes a new message channel.
		/// </summary>
		/// <param name="addrDevice">The device to connect the message channel to.</param>
		/// <returns>An object of the IChannel interface that represents the connection.</returns>
		/// <exception cref="PELTELOR.ElreVia.Core.Online.GWNotConnectedException">If the gateway is not connected.</exception>
		internal IChannel OpenChannel( IDeviceAddress addrDevice )
		{
			IChannel channel;
			// The channel is created under a lock, but it is connected after the lock is released.
			// The blocking channel connect therefore does not hold the lock.
			lock ( _mutexConnection )
			{
				if ( _connection == null || !_connection.IsConnected )
					throw new GWNotConnectedException( "A connection must be open on a channel to proceed." );

				channel = _connection.CreateChannel( addrDevice );
			}

			IAsyncResult asyncResult = channel.BeginConnect( null, null );
			channel.EndConnect( asyncResult );
			return channel;
		}

		internal void CloseChannel( IChannel channel )
		{
			// A channel that is not connected is left untouched.
			if ( channel.IsConnected )
			{
				IAsyncResult asyncResult = channel.BeginDisconnect( null, null );
				channel.EndDisconnect( asyncResult );
			}
		}

		#endregion
		#region [Class] AsyncResult
		/// <summary>
		/// Holds no lock; SetResult publishes the outcome and signals the event. Dispose closes the
		/// event.
		/// </summary>
		private class AsyncResult : IAsyncResult
		{
			private object _state; 
			private bool _bCompletedSynchronously;
			private bool _bCompleted;
			private System.Threading.ManualResetEvent _asyncEvent;
			private AsyncCallback _callback;
			private Exception _exception;

			#region IAsyncResult Members
			public object AsyncState
			{ 
				get { return _state; } 
			}

			public bool CompletedSynchronously
			{ 
				get { return _bCompletedSynchronously; }
				set { _bCompletedSynchronously = value; }
			}

			public System.Threading.WaitHandle AsyncWaitHandle
			{ 
				get { return _asyncEvent; } 
			}

			public bool IsCompleted
			{ 
				get { return _bCompleted; }
			}
			#endregion
			#region Constructor
			public AsyncResult( object state, GatewayInstance gateway, AsyncCallback callback )
			{
				_state = state;
				_asyncEvent = new System.Threading.ManualResetEvent( false );
				_callback = callback;
			}
			#endregion

			public void SetResult( bool bCompletedSynchronously, Exception ex )
			{
				_bCompleted = true;
				_bCompletedSynchronously = bCompletedSynchronously;
				_exception = ex;
				_asyncEvent.Set();
			}
			public void ThrowResultException()
			{
				if ( _exception != null )
					throw _exception;
			}

			public AsyncCallback Callback
			{
				get { return _callback; }
			}

			public void Dispose()
			{
				_asyncEvent.Close();
			}
		}
		#endregion
		
		#region [Class] EnumDevicesResult
		private class EnumDevicesResult : AsyncResult
		{
			internal EnumDevicesResult( EnumDevicesCallback enumCallback, object state, GatewayInstance gateway, AsyncCallback callback )
				: base( state, gateway, callback )
			{
				_enumCallback = enumCallback;
			}
			private IAsyncResult _asyncResult;
			private EnumDevicesCallback _enumCallback;
			public EnumDevicesCallback EnumCallback
			{
				get { return _enumCallback; }
			}

			public IAsyncResult AsyncResult
			{
				get { return (IAsyncResult) _asyncResult; }
				set { _asyncResult = value; }
			}

		}
		#endregion

		#region Event helpers
		internal event GatewayRenamedEventHandler GatewayRenamed;
		internal event EventHandler GatewayChanged;

		private void RaiseGatewayChanged()
		{
			if ( GatewayChanged != null )
				GatewayChanged( this, new EventArgs() );
		}
		#endregion

		/// <summary>
		/// Waits for asyncResult to complete with a timeout of nSeconds seconds.
		/// </summary>
		/// <param name="asyncResult">The result to wait for.</param>
		/// <param name="nSeconds">The timeout in seconds.</param>
		/// <returns>Returns true when asyncResult completed or false if the timeout occured.</returns>
		public static bool ActiveWaitWithTimeout(IAsyncResult asyncResult, int nSeconds)
		{
			// Polls in 100 ms steps, pumping the Windows Forms message queue between polls. Other
			// handlers can therefore run during the wait. With nSeconds = 120 this is up to about
			// 1200 polls, measured by wall-clock time.
			TimeSpan timeout = new TimeSpan(0, 0, nSeconds);
			DateTime start = DateTime.Now;

			// There is no sense in using AsyncWaitHandle because we must run DoEvents().
			while (!asyncResult.AsyncWaitHandle.WaitOne(100, false))
			{
				// ActiveWait
				System.Windows.Forms.Application.DoEvents();

				if (asyncResult.IsCompleted)
					break;

				DateTime now = DateTime.Now;
				if( now - start > timeout )
					return false;
			}
			return true;
		}

		public override void AfterDeserialize()
		{
			// Instances loaded without a guid get a fresh one here. A default-constructed instance
			// keeps Guid.Empty until then.
			if ( _gatewayGuid.Equals( Guid.Empty ) )
				_gatewayGuid = Guid.NewGuid( );
		}

		#region Device cache
		#region Attributes
		/// <summary>
		/// Reads or writes the flags value in combination with the serialization.
		/// </summary>
		[StorageVersion( "3.3.0.0" )]
		[DefaultSerialization( "GatewayFlags" ) ]
		private uint SerializeFlags
		{
			get { return (uint)_flags; }
			// Restores the flags during loading without raising GatewayChanged, unlike the Flags
			// setter.
			set { _flags = (GatewayFlags)value; }
		}
		#endregion
		/// <summary>
		/// A utility to keep references to asyncResults without knowing their lifetime. This utility should be used for inner lists, that may contain
		/// wasted results that are not weak-referenced by any other object. Using weak references you get notified when references are gone.
		/// </summary>
		protected class WeakAsyncResultList 
		{
			private LList<WeakReference> list = new LList<WeakReference>();
			public void AddResult( IAsyncResult asyncRes )
			{
				list.Add( new WeakReference( asyncRes ) );
			}
			public bool ContainsResult( IAsyncResult asyncRes )
			{
				return Find( asyncRes ) != -1;
			}
			public void RemoveResult( IAsyncResult asyncRes )
			{
				// Only one entry is removed. If a result was added twice, another entry for it
				// remains.
				int i = Find( asyncRes );
				if ( i >= 0 )
					list.RemoveAt( i );
			}
			public bool IsEmpty 
			{
				get 
				{
					for ( int i= list.Count - 1; i >= 0; --i )
					{
						IAsyncResult asyncRes = (IAsyncResult) list[i].Target;
						if ( asyncRes == null )
							list.RemoveAt( i );
						else
							return false;
					}
					return true;
				} 
			}
			protected int Find( IAsyncResult asyncRes )
			{
				// The list is walked backwards, so RemoveAt on a dead entry does not shift entries
				// not yet visited.
				for ( int i = list.Count - 1; i >= 0; --i )
				{
					try
					{
						object o = list[i].Target; // keeps a strong reference to the target while it is checked
						IAsyncResult targetAsyncRes = (IAsyncResult) o;
						if ( targetAsyncRes == null )
							list.RemoveAt( i );
						else if ( object.ReferenceEquals( targetAsyncRes, asyncRes ) )
							return i;
					}
					catch ( ArgumentOutOfRangeException ex )
					{
						Debug.WriteLine( ex );
						throw;
					}
				}
				return -1;
			}
		}
		#endregion
		
		#region IGateway2 Members

		public void AddDeviceToCache( ITargetDescription device )
		{
			// An entry with the same address is replaced. Its lock flag carries over to the new
			// device, which is appended at the end.
			foreach ( ITargetDescription dev in _deviceCache )
				if ( dev.Address.Equals( device.Address ) )
				{
					if ( dev.LockToCache )
						device.LockToCache = true;
					// Removing during foreach is followed immediately by break, so the enumerator
					// is not advanced after the change.
					_deviceCache.Remove( dev );
					break;
				}

			_deviceCache.Add( device );
			// Raised on every add, including replacements.
			this.RaiseGatewayChanged();
		}

		public void RemoveDeviceFromCache( ITargetDescription device )
		{
			foreach ( ITargetDescription dev in _deviceCache )
				if ( dev.Address.Equals( device.Address ) && dev.Name.Equals( device.Name ) )
				{
					_deviceCache.Remove( dev );
					RaiseGatewayChanged();
					break;
				}
		}

		public ITargetDescription[] GetCachedDevices()
		{
			// The caller gets a copy of the list. Changing the array does not change the cache,
			// but the device objects themselves are shared.
			ITargetDescription[] arr = new ITargetDescription[ _deviceCache.Count ];
			_deviceCache.CopyTo( arr );
			return arr;
		}

		public void ClearDeviceCache()
		{
			// Iterating backwards keeps indices valid across RemoveAt. Locked devices survive, and
			// GatewayChanged is raised even if nothing was removed.
			for ( int i = _deviceCache.Count - 1; i >= 0; --i )
			{
				ITargetDescription dev = _deviceCache[ i ];
				if ( dev.LockToCache == false )
					_deviceCache.RemoveAt( i ); // delete the device from the device cache, if cache locking is off
			}
			RaiseGatewayChanged();
		}
		#endregion
	}
	#endregion
	
}
