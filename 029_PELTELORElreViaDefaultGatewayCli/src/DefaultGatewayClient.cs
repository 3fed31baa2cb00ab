using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.PInvoke;
using Res = PELTELOR.ElreVia.DefaultGatewayClient.Strings;

namespace PELTELOR.ElreVia.DefaultGatewayClient
{
	[TypeGuid("{4bd7c207-e9d3-4f66-9361-898dceeec2b7}")]
	internal class DefaultGatewayClient : IGatewayClient
	{
		private bool _bInitialized;
		private ArrayList _gatewayDrivers;
		private ushort _wVersionMajor;
		private ushort _wVersionMinor;

		/// <summary>
		/// Test if the DLL containing the Gateway Client is installed and return a list with the communication drivers
		/// </summary>
		/// <returns>List of commmunication drivers.</returns>
		public IGatewayDriver[] GetGatewayDrivers()
		{
			// Initialization is lazy and runs on first use from either public entry point.
			if ( !_bInitialized )
				Initialize();

			if ( _gatewayDrivers == null )
			{
				// The native enumeration calls back once per driver to fill the list. This runs
				// only once, and later calls copy from the cached list.
				_gatewayDrivers = new ArrayList( 2 );
				GatewayClientDll.EnumCommDrivers( new GatewayClientDll.EnumCommDriversCallback( GatewayDriverCallback ));
			}
			
			GatewayDriver[] arDrivers = new GatewayDriver[ _gatewayDrivers.Count ];
			_gatewayDrivers.CopyTo( arDrivers );
			return arDrivers;
		}

		/// <summary>
		/// Create a new communication channel to a gateway
		/// </summary>
		/// <param name="driver">The driver.</param>
		/// <param name="parameter">The parameter.</param>
		/// <returns></returns>
		public IGatewayConnection CreateConnection( IGatewayDriver driver, IGatewayParams parameter )
		{
			if ( !_bInitialized )
				Initialize();
			return new DefaultGatewayConnection( driver, this, parameter );
		}

		/// <summary>
		/// Checks the version.
		/// </summary>
		/// <param name="wMinVersionMajor">Min version major.</param>
		/// <param name="wMinVersionMinor">Min version minor.</param>
		/// <returns></returns>
		internal bool CheckVersion( ushort wMinVersionMajor, ushort wMinVersionMinor)
		{
			// The major version decides first, then the minor. With a minimum of 1.4, versions 2.0
			// and 1.4 pass and 1.3 fails.
			if ( _wVersionMajor > wMinVersionMajor )
				return true;
			
			if ( _wVersionMajor < wMinVersionMajor )
				return false;
			return _wVersionMinor >= wMinVersionMinor;
		}
		[DllImport( "kernel32.dll", EntryPoint = "LoadLibrary" )]
		private static extern IntPtr LoadLibrary( string fileName );
		private IntPtr loadLib = IntPtr.Zero;
		private void Initialize()
		{
			//Do this in case the Gw Client Dll is in the wrong directory
			string path = string.Empty;
			ComponentManager5 manager = ComponentManager.Singleton as ComponentManager5;
			if ( manager != null )
				path = System.IO.Path.Combine( manager.CommonFolder, "GWClient.dll" );
			else
				path = System.IO.Path.Combine( ComponentManager.Singleton.RootFolder, "Common\\GWClient.dll");	
			
			// Loads the library by full path from the common folder, so it is found even when it
			// is not on the default search path.
			loadLib = LoadLibrary( path );
			if ( loadLib == IntPtr.Zero )
			{
				// Without a main frame, the failure is only written to the console and
				// initialization continues.
				if ( SystemInstances.Engine.Frame != null)
					throw new System.DllNotFoundException( Strings.ErrGwClientDllNotFound);
				else
					System.Console.WriteLine( Res.ErrGwClientDllNotFound );
			}
				
			// The native client is initialized only when the interface version is accepted. The
			// client is still marked initialized, so the check is not retried.
			if ( CheckVersionOfGwClientDll() )
			{
				GatewayClientDll.MainClientInit();
			}
			// On exit the native client is shut down even if its initialization was skipped.
			// Failures there are swallowed.
			SystemInstances.Engine.Exiting += OnEngineExiting;			
			_bInitialized = true;

		}

		private void OnEngineExiting()
		{
			try
			{
				GatewayClientDll.MainClientExit();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Define the comm drivers
		/// </summary>
		private void GatewayDriverCallback( uint hDriver,
			[In] ref GUID pGuid,
			[MarshalAs( UnmanagedType.LPWStr ), In] string pstName, 
			[In] ref PARAMDEFLIST pParams,
			byte bLast,
			int nMinPingInterval )
		{
			// Called once per driver by the native enumeration. The last-entry flag is not used.
			_gatewayDrivers.Add( new GatewayDriver( hDriver, pGuid, pstName,
				pParams, nMinPingInterval ) );
		}

		/// <summary>
		/// Checks the visioninformation from the gwclient.dll
		/// </summary>
		private bool CheckVersionOfGwClientDll()
		{
			try
			{
				GatewayClientDll.GetInterfaceVersion(out _wVersionMajor, out _wVersionMinor);
				// Only interface 1.x with a minor version of at least 4 is accepted. The empty
				// exceptions only route to the catch, which stores the error message.
				if ( _wVersionMajor != 1 )
					throw new Exception( "" );
				if ( _wVersionMinor < 4 )
					throw new Exception( "" );
				return true;
			}
			catch ( Exception )
			{					
				SystemInstances.MessageStorage.AddMessage( OnlineMessageCategory.Singleton,
					new OnlineMessage(Res.ErrGwClientDllInvalid, Severity.Error ));
				return false;
			}
		}
	}
}
