using System;
using System.Collections.Generic;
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
	/// Script Wrapper for IExplicitConnector
	/// </summary>
	internal class ScriptExplicitConnectorObjects
		: ScriptCommonBaseGeneric<IExplicitConnector>
		, IScriptExplicitConnectorObject
		, IParameterSetContainer
	{
		public ScriptExplicitConnectorObjects( IScriptObject baseObject )
			: base( baseObject )
		{
		}

		#region IScriptExplicitConnectorObject Implementation
		
		/// <summary>
		/// Indicates that this is an explicit connector.
		/// </summary>
		public bool is_explicit_connector {	get { return true;}}


		/// <summary>
		/// Returns interfaces that can be inserted at the specified index.
		/// </summary>
		/// <param name="index">index or -1 to append as last child  .</param>
		/// <returns>The read only list of interface objects ({4423DF30-2C38-4bdf-9395-D42825063F1D}) that can be inserted at the specified index.</returns>
		public IList<string> allowed_interfaces_at( int index )
		{
			return LinqExt.ToReadonlyList( this.GetReadable().GetPossibleInterfacesForInsert( index ) );
		}

		/// <summary>
		/// Returns the module type of this connector
		/// </summary>
		/// <returns>module type for {808BA756-878E-47B4-A763-C9AC22544987}</returns>
		public int module_type
		{
			get { return this.GetReadable().ModuleType; }
		}

		/// <summary>
		/// Returns the name of the provided interface
		/// </summary>
		/// <returns>provided interface name</returns>
		public string @interface
		{
			get { return this.GetReadable().Interface; }
		}

		/// <summary>
		/// Returns the visible interface name
		/// </summary>
		/// <returns>visible interface name</returns>
		public string interface_name
		{
			get { return this.GetReadable().VisibleInterfaceName; }
		}

		/// <summary>
		/// Returns the connector id for this connector
		/// </summary>
		/// <returns>the connector id</returns>
		public int connector_id
		{
			get { return this.GetReadable().ConnectorId; }
		}

		/// <summary>
		/// Returns the host path for this connector
		/// </summary>
		/// <returns>the host path</returns>
		public int host_path
		{
			get { return this.GetReadable().HostPath; }
		}
	
		/// <summary>
		/// Returns a value indicating the role of this connector
		/// </summary>
		public ConnectorRole connector_role
		{
			get { return this.GetReadable().ConnectorRole; }
		}

		/// <summary>
		/// Returns whether this connector is explicit configurable
		/// </summary>
		public bool is_explicit
		{
			get { return this.GetReadable().IsExplicit; }
		}
		
		/// <summary>
		/// Returns the host parameter set
		/// </summary>
		public IScriptDeviceParameterSet host_parameters
		{
			// A new parameter set wrapper is created on every access. Unlike device_parameters, it
			// is not cached.
			get { return new ScriptDeviceParameterSet( this ); }
		}

		#region Implementation of IParameterSetContainer

		public IParameterSet ParameterSet
		{
			get { return this.GetReadable().HostParameterSet; }
		}

		/// <summary>
		/// Returns the parent object of this connector as a script object.
		/// </summary>
		public IExtendedObject<IScriptObject> get_device_object()
		{
			IExtendedObject<IScriptProject> project = this.BaseObject.project;
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub( this.BaseObject.handle, this.BaseObject.guid );
			// An empty parent guid means there is no parent, so callers must handle null.
			if( mos.ParentObjectGuid == Guid.Empty )
			{
				return null;
			}
			// The parent is created in the same project as this connector.
			return Common.Projects.CreateScriptObject( project, mos.ParentObjectGuid );
		}

		void IParameterSetContainer.PerformWithWriteableCopy( Action<IParameterSet> action )
		{
			// Narrows the connector's writable copy to its host parameter set.
			this.PerformWithWriteableCopy( ( connector ) => action( connector.HostParameterSet ) );
		}

		#endregion
		#endregion
	}
}
