/*
 * Supplies the script-side extension objects for script objects and script projects. For a script
 * object, the object's meta stub gives its real type. From that type it yields either a device
 * wrapper or the NoDeviceObject marker, and then either an explicit-connector wrapper or the
 * NoExplicitConnectorObject marker. A script project gets the extension that adds devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

using LinqExt = PELTELOR.ElreVia.Utilities.Enumerable;

namespace PELTELOR.ElreVia.ScriptDriverDeviceObject
{
	/// <summary>
	/// Implementation of IObjectExtender
	/// </summary>
	[TypeGuid( "{28B013DB-4FD1-4703-AE15-58A16C544346}" )]
	public class DeviceObjectExtender : IObjectExtender
	{
		#region IObjectExtender Implementation

		/// <summary>
		/// IObjectExtender Implementation
		/// </summary>
		public IEnumerable<object> GetExtensions<T>( IExtendedObject<T> extendedObject )
			where T : IBaseObject<T>
		{
			// The as-cast gives null for base objects that are not script objects, and then this
			// whole block is skipped.
			ScriptEngine.BasicFunctionality.IScriptObject scriptObject = extendedObject.BaseObject as ScriptEngine.BasicFunctionality.IScriptObject;

			if( scriptObject != null )
			{
				// The stub is looked up by handle and guid, and its ObjectType decides both checks
				// below.
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub( scriptObject.handle, scriptObject.guid );
				if( typeof(IDeviceObject4).IsAssignableFrom( mos.ObjectType ) )
				{
					yield return new ScriptDeviceObject( scriptObject );
				}
				else
				{
					// The shared marker reports is_device as false, so a non-device script object
					// still gets exactly one device-related extension.
					yield return NoDeviceObject.SINGLETON;
				}
				// This check is independent of the device check, so an object whose type
				// implements both interfaces gets both real wrappers.
				if( typeof( IExplicitConnector ).IsAssignableFrom( mos.ObjectType ) )
				{
					yield return new ScriptExplicitConnectorObjects( scriptObject );
				}
				else
				{
					yield return NoExplicitConnectorObject.SINGLETON;
				}
			}

			// This is a separate cast rather than an else branch, so a base object that is both a
			// script object and a project receives the extensions for both.
			ScriptEngine.BasicFunctionality.IScriptProject project = extendedObject.BaseObject as ScriptEngine.BasicFunctionality.IScriptProject;
			if( project != null )
			{
				yield return new ScriptProjectDeviceExtension( project );
			}
		}

		/// <summary>
		/// These must match the types cast in GetExtensions.
		/// </summary>
		public IEnumerable<Type> ExtendableTypes
		{
			get
			{
				yield return typeof( ScriptEngine.BasicFunctionality.IScriptObject );
				yield return typeof( ScriptEngine.BasicFunctionality.IScriptProject );
			}
		}

		#endregion
	}

	internal class NoDeviceObject : IScriptDeviceObjectMarker
	{
		/// <summary>
		/// The marker is stateless, so one instance is shared by every non-device script object.
		/// </summary>
		internal static readonly NoDeviceObject SINGLETON = new NoDeviceObject();

		#region IScriptDeviceObjectMarker Implementation

		public bool is_device { get { return false; } }

		#endregion
	}

	internal class NoExplicitConnectorObject : IScriptExplicitConnectorObjectMarker
	{
		internal static readonly NoExplicitConnectorObject SINGLETON = new NoExplicitConnectorObject();

		#region IScriptExplicitConnectorObjectMarker Implementation

		public bool is_explicit_connector { get { return false; } }

		#endregion
	}
}
