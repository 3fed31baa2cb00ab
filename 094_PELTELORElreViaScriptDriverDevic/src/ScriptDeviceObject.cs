using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;

using LinqExt = PELTELOR.ElreVia.Utilities.Enumerable;

namespace PELTELOR.ElreVia.ScriptDriverDeviceObject
{
	/// <summary>
	/// Script Wrapper for IDeviceObject4
	/// </summary>
	internal class ScriptDeviceObject
		: ScriptCommonBaseGeneric<IDeviceObject4>
		, IScriptDeviceObject3
		, IParameterSetContainer
	{
		public ScriptDeviceObject( IScriptObject baseObject )
			: base( baseObject )
		{
		}

		#region IScriptDeviceObject Implementation

		#region Script IScriptDeviceObject3 Implementation

		/// <summary>
		/// Returns the identification of the device object.
		/// </summary>
		/// <returns>the identification of the device object</returns>
		public IDeviceId get_device_identification()
		{
			// A new DeviceId wrapper is built on every call, so results are not reference-equal.
			return new DeviceId( this.GetReadable().DeviceIdentification );
		}

		/// <summary>
		/// Enables the device object.
		/// </summary>
		public void enable()
		{
			// The change is made on a modifiable copy. Commit runs inside the using block, so it
			// happens before the copy is disposed.
			using( Modifyable modifyable = this.GetModifyable() )
			{
				modifyable.DeviceObject.Disable = false;
				modifyable.Commit();
			}
		}

		/// <summary>
		/// Disables the device object.
		/// </summary>
		public void disable()
		{
			using( Modifyable modifyable = this.GetModifyable() )
			{
				modifyable.DeviceObject.Disable = true;
				modifyable.Commit();
			}
		}

		/// <summary>
		/// Returns a value indicating whether the device object is enabled.
		/// </summary>
		/// <returns>true indicates that the device object is enabled. false indicates that the device object is disabled</returns>
		public bool is_enabled()
		{
			// The object stores a Disable flag, so enabled is its negation.
			return !this.GetReadable().Disable;
		}

		/// <summary>
		/// Updates the device object description in the library for the specified configurable device object. 
		/// </summary>
		/// <param name="id">The new device identification which shall come from the library </param>
		/// <param name="stModuleId">The new module identification if needed.</param>
		public void update( IDeviceId id, string stModuleId )
		{
			// Forwards to the string overload. The id must not be null.
			update( id.type, id.id, id.version, stModuleId );
		}

		/// <summary>
		/// Updates the device object description in the library for the specified configurable device object. 
		/// </summary>
		/// <param name="iType">The new device type which shall come from the library </param>
		/// <param name="stId">The new device identification which shall come from the library </param>
		/// <param name="stVersion">The new device version which shall come from the library </param>
		/// <param name="stModuleId">The new module identification if needed.</param>
		public void update( int iType, string stId, string stVersion, string stModuleId )
		{
			string[] args;
			string versionToStore;
			// Validates the identification and yields the version to store. That version, not
			// stVersion, goes into the command arguments.
			Common.CheckDeviceIdentification( iType, stId, stModuleId, stVersion, out versionToStore );
			// Argument order is handle, type, id, version, optional "-M=" module option, and guid.
			// The module option is inserted before the guid, so the guid always stays last.
			if( String.IsNullOrEmpty( stModuleId ) )
			{
				args = new string[5] 
				{
					this.BaseObject.handle.ToString(),
					iType.ToString(),
					stId,
					versionToStore,
					this.BaseObject.guid.ToString()
				};
			}
			else
			{
				args = new string[6] 
				{ 
					this.BaseObject.handle.ToString(),
					iType.ToString(),
					stId,  
					versionToStore,
					"-M=" + stModuleId,
					this.BaseObject.guid.ToString()
				};
			}
			// The update runs as a command identified by its guid instead of changing the object
			// in place.
			Common.ExecuteCommand( DEVICE_UPDATE_COMMAND, args );
		}

		public bool get_simulation_mode()
		{
			return this.GetReadable().SimulationMode;
		}
		
		public void set_simulation_mode( bool bSimulation )
		{
			using( Modifyable modifyable = this.GetModifyable() )
			{
				modifyable.DeviceObject.SimulationMode = bSimulation;
				modifyable.Commit();
			}
		}
			
		/// <summary>
		/// Returns the gateway that applies to the device
		/// </summary>
		/// <returns>The guid of the gateway</returns>
		public Guid get_gateway()
		{
			ICommunicationSettings communication = this.GetReadable().CommunicationSettings;
			return communication.Gateway;
		}

		/// <summary>
		/// Returns the target system address
		/// </summary>
		/// <returns>if one is set or if the driver does not support address settings otherwise an empty string</returns>
		public string get_address()
		{
			ICommunicationSettings communication = this.GetReadable().CommunicationSettings;
			IDeviceAddress address = communication.Address;
			// A missing address is returned as an empty string, so scripts always get a string.
			return (address != null) ? address.ToString() : "";
		}

		/// <summary>
		/// Sets the target system address
		/// </summary>
		/// <param name="stGateway">A string representation of a Guid which identifies a gateway that applies to the device. </param>
		/// <param name="stAddress">The address of the target system which shall be used.</param>
		public void set_gateway_and_address( string stGateway, string stAddress )
		{
			// A null or empty string means no gateway. Any other text must be a valid Guid, or the
			// Guid constructor throws FormatException.
			if( String.IsNullOrEmpty( stGateway ) )
			{
				this.set_gateway_and_address( Guid.Empty, stAddress );
			}
			else
			{
				this.set_gateway_and_address( new Guid( stGateway ), stAddress );
			}
		}

		/// <summary>
		/// Sets the target system address
		/// </summary>
		/// <param name="gateway">The gateway guid that applies to the device.</param>
		/// <param name="stAddress">The address of the target system which shall be used.</param>
		public void set_gateway_and_address( Guid gateway, string stAddress )
		{
			IDeviceAddress address;
			// An empty gateway together with an empty address clears the setting. Giving only one
			// of the two is rejected below.
			if( Guid.Empty.Equals( gateway ) && String.IsNullOrEmpty( stAddress ) )
			{
				address = null;
			}
			else
			{
				if( Guid.Empty.Equals( gateway ) )
				{
					throw new ArgumentException( Strings.AddressGivenWithEmptyGateway );
				}
				else if( String.IsNullOrEmpty( stAddress ) )
				{
					throw new ArgumentException( Strings.GatewayGivenWithEmptyAddress );
				}
				// The gateway must be known to the online manager.
				IGateway gatewayObject = SystemInstances.OnlineMgr.GetGateway( gateway );
				if( gatewayObject == null )
				{
					throw new ArgumentException( String.Format( Strings.GatewayX0NotFound, gateway ) );
				}
				// The gateway's driver parses the address text. A null result means the text is
				// not a valid address for that driver.
				address = gatewayObject.Driver.CreateDeviceAddress( stAddress );
				if( address == null )
				{
					throw new ArgumentException( Strings.GateWayDriverCouldNotConvert );
				}
			}

			// All validation finishes before the copy is opened, so rejected input never modifies
			// the object.
			using( Modifyable modifyable = this.GetModifyable() )
			{
				IDeviceObject4 device = modifyable.DeviceObject;
				ICommunicationSettings communication = device.CommunicationSettings;
				// Gateway and address are committed together in one modification, so they stay
				// consistent.
				communication.Gateway = gateway;
				communication.Address = address;
				modifyable.Commit();
			}
		}
		
		/// <summary>
		/// Indicates that this is a device object.
		/// </summary>
		public bool is_device { get { return true; } }

		/// <summary>
		/// Returns the module identification
		/// </summary>
		/// <returns>the module identification</returns>
		public string get_module_identification()
		{
			IDeviceIdentification identification = this.GetReadable().DeviceIdentification;
			IModuleIdentification moduleIdentification = identification as IModuleIdentification;
			// A non-module identification or a null ModuleId yields an empty string, never null.
			return ( moduleIdentification != null && moduleIdentification.ModuleId != null ) ? moduleIdentification.ModuleId : String.Empty;
		}

		/// <summary>
		/// Returns interfaces that can be inserted at the specified index.
		/// The result depends on the interfaces of the device object and the specified index.
		/// If index is -1 the list of possible interfaces for appending a child is returned.
		/// </summary>
		/// <param name="index">index or -1 to append as last child  .</param>
		/// <returns>The read only list of interface objects ({4423DF30-2C38-4bdf-9395-D42825063F1D}) that can be inserted at the specified index.</returns>
		public IList<string> allowed_interfaces_at( int index )
		{
			// An index of -1 asks for interfaces that can be appended as the last child.
			return LinqExt.ToReadonlyList( this.GetReadable().GetPossibleInterfacesForInsert( index ) );
		}

		/// <summary>
		/// Returns the parameter set of the device object. 
		/// </summary>
		public IScriptDeviceParameterSet device_parameters
		{
			get
			{
				// The wrapper is created on first access and then reused for this object.
				if( _deviceParameters == null )
				{
					_deviceParameters = new ScriptDeviceParameterSet( this );
				}
				return _deviceParameters;
			}
		}
		private IScriptDeviceParameterSet _deviceParameters;

		/// <summary>
		/// Returns the connectors set of the device object.
		/// </summary>
		public IScriptDeviceConnectorSet connectors
		{
			get
			{
				if( _connectors == null )
				{
					_connectors = new ScriptConnectorSet( this );
				}
				return _connectors;
			}
		}
		private IScriptDeviceConnectorSet _connectors;

		#region IParameterSetContainer Implementation

		public IParameterSet ParameterSet
		{
			get { return this.GetReadable().DeviceParameterSet; }
		}

		/// <summary>
		/// Narrows the device-wide writable copy to its parameter set, so parameter-set writers
		/// only touch parameters.
		/// </summary>
		void IParameterSetContainer.PerformWithWriteableCopy( Action<IParameterSet> action )
		{
			this.PerformWithWriteableCopy( (device) => action( device.DeviceParameterSet ) );
		}
		#endregion

		#region IScriptDeviceObject2 Implementation

		public IExtendedObject<IScriptObject> get_device_object()
		{
			return BaseObject.Extender;
		}
		#endregion

		#endregion
		#endregion

		#region Constants

		/// <summary>
		/// Command guid used to run the device update.
		/// </summary>
		private static readonly Guid DEVICE_UPDATE_COMMAND = new Guid( "{361c88a2-559e-4893-9fc5-c2fc635dcbc4}" );

		#endregion
	}
}
