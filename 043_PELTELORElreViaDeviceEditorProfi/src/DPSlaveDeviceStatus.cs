/*
 * Turns raw status parameters read from a connected device into display strings and raises a
 * change notification for each, so bound read-only text boxes refresh. LoadData first reads the
 * enumeration tables for parameters 201 to 203 from the host parameter set. CreateWatchpoints then
 * subscribes to parameters 200 to 205, and each callback converts its value either directly or by
 * looking it up in those tables. LoadData must therefore run before values arrive, or every lookup
 * finds an empty table and yields an empty string. RemoveWatchpoints ends the subscriptions
 * through the same manager.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorProfibusSlave.Util;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;
using AbstractViewModel = PELTELOR.ElreVia.DeviceEditorProfibusSlave.Util.AbstractViewModel;
using WatchpointManager = PELTELOR.ElreVia.DeviceEditor.Util.WatchpointManager;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave
{
	internal class DPSlaveDeviceStatus : AbstractViewModel
	{
		/// <summary>
		/// Owns every watchpoint created here, so RemoveWatchpoints can drop them all in one call;
		/// the callbacks also read their values through it.
		/// </summary>
		private WatchpointManager wm = new WatchpointManager();

		/// <summary>
		/// Lookup tables from raw value to visible name, filled by LoadData; they start empty so a
		/// value arriving earlier maps to an empty string rather than failing on null.
		/// </summary>
		private ExtEnumerationValue<uint>[] _baudrates = new ExtEnumerationValue<uint>[0];
		private ExtEnumerationValue<byte>[] _networkStates = new ExtEnumerationValue<byte>[0];
		private ExtEnumerationValue<byte>[] _moduleStates = new ExtEnumerationValue<byte>[0];

		private byte _nAddress;
		public byte Address
		{
			get { return _nAddress; }
			set 
			{ 
				_nAddress = value;
				NotifyPropertyChanged( "Address" );
			}
		}

		private string _stBaudrate;
		public string Baudrate
		{
			get { return _stBaudrate; }
			set 
			{ 
				_stBaudrate = value;
				NotifyPropertyChanged( "Baudrate" );
			}
		}

		private string _NetworkStatus;
		public string NetworkStatus
		{
			get { return _NetworkStatus; }
			set 
			{ 
				_NetworkStatus = value;
				NotifyPropertyChanged( "NetworkStatus" );
			}
		}

		private string _ModuleStatus;
		public string ModuleStatus
		{
			get { return _ModuleStatus; }
			set 
			{ 
				_ModuleStatus = value;
				NotifyPropertyChanged( "ModuleStatus" );
			}
		}

		private string _Telegram;
		public string Telegram
		{
			get { return _Telegram; }
			set 
			{ 
				_Telegram = value;
				NotifyPropertyChanged( "Telegram" );
			}
		}

		private string _SoftwareVersion;
		public string SoftwareVersion
		{
			get { return _SoftwareVersion; }
			set 
			{
				_SoftwareVersion = value;
				NotifyPropertyChanged( "SoftwareVersion" );
			}
		}

		/// <summary>
		/// Each callback runs whenever its watched parameter changes and assigns through a property
		/// setter, so the change notification reaches the bound controls. Parameter 204 is shown as
		/// the decimal text of its byte, for example 7 becomes "7".
		/// </summary>
		internal void CreateWatchpoints( IConnector con )
		{
			try
			{
				wm.CreateWatchpoint( con.HostParameterSet.GetParameter( 200 ), varRef =>
					{
						Address = wm.GetValue<byte>(varRef);
					} );
				wm.CreateWatchpoint( con.HostParameterSet.GetParameter( 201 ), varRef =>
					{
						ApplyBaudrate(wm.GetValue<uint>(varRef));
					} );
				wm.CreateWatchpoint( con.HostParameterSet.GetParameter( 203 ), varRef =>
					{
						ApplyModuleStatus(wm.GetValue<byte>(varRef));
					} );
				wm.CreateWatchpoint( con.HostParameterSet.GetParameter( 202 ), varRef =>
					{
						ApplyNetworkStatus(wm.GetValue<byte>(varRef));
					} );
				wm.CreateWatchpoint( con.HostParameterSet.GetParameter( 204 ), varRef =>
					{
						Telegram = wm.GetValue<byte>(varRef).ToString();
					} );
				wm.CreateWatchpoint( con.HostParameterSet.GetParameter( 205 ), varRef =>
					{
						SoftwareVersion = wm.GetValue<string>(varRef);
					} );
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Linear search for the first entry whose Value equals the raw baud rate; with duplicate
		/// values the first one wins, and no match clears the display to an empty string instead of
		/// leaving a stale name.
		/// </summary>
		private void ApplyBaudrate( uint baudrate )
		{
			foreach ( ExtEnumerationValue<uint> val in _baudrates )
			{
				if ( val.Value == baudrate )
				{
					Baudrate = val.VisibleName;
					return;
				}
			}
			Baudrate = string.Empty;
		}

		/// <summary>
		/// Same lookup as ApplyBaudrate, against the module state table.
		/// </summary>
		private void ApplyModuleStatus( byte status )
		{
			foreach ( ExtEnumerationValue<byte> val in _moduleStates )
			{
				if ( val.Value == status )
				{
					ModuleStatus = val.VisibleName;
					return;
				}
			}
			ModuleStatus = string.Empty;
		}

		private void ApplyNetworkStatus( byte status )
		{
			foreach ( ExtEnumerationValue<byte> val in _networkStates )
			{
				if ( val.Value == status )
				{
					NetworkStatus = val.VisibleName;
					return;
				}
			}
			NetworkStatus = string.Empty;
		}

		/// <summary>
		/// The properties keep their last text after removal; only the callbacks stop.
		/// </summary>
		internal void RemoveWatchpoints()
		{
			wm.RemoveWatchpoints();
		}

		public override void SaveData( IConnector con )
		{
			//No saving of data, this object is bound to StatusPanel controls
		}

		/// <summary>
		/// Reads the three tables through an adapter over the IParameterSet2 view of the host set
		/// and keeps only their EnumValues arrays; calling it again replaces them.
		/// </summary>
		public override void LoadData( IConnector con )
		{
			IParameterSet set = con.HostParameterSet;
			ParameterSetAdapter adapter = new ParameterSetAdapter( set as IParameterSet2 );

			_baudrates = adapter.ReadEnumeration<uint>( 201 ).EnumValues;
			_networkStates = adapter.ReadEnumeration<byte>( 202 ).EnumValues;
			_moduleStates = adapter.ReadEnumeration<byte>( 203 ).EnumValues;
		}
	}
}
