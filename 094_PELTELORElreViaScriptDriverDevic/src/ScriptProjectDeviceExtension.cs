using System;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverDeviceObject
{
	/// <summary>
	/// Script extension of a project to add devices
	/// </summary>
	internal class ScriptProjectDeviceExtension
		: IScriptProjectDeviceExtension
	{
		private readonly IScriptProject _baseObject;

		public ScriptProjectDeviceExtension( IScriptProject baseObject )
		{
			_baseObject = baseObject;
		}

		#region IScriptProjectDeviceExtension Implementation

		/// <summary>
		/// Adds a device to the project.
		/// </summary>
		/// <param name="stName">The name of the new device.</param>
		/// <param name="id">The device identification which shall come from the library </param>
		/// <param name="stModuleId">The module identification if needed.</param>
		public void add( string stName, IDeviceId id, string stModuleId )
		{
			// Forwards to the string overload. The id must not be null.
			add( stName, id.type, id.id, id.version, stModuleId );
		}

		/// <summary>
		/// Adds a device to the project.
		/// </summary>
		/// <param name="stName">The name of the new device.</param>
		/// <param name="iType">The device type which shall come from the library </param>
		/// <param name="stId">The device identification which shall come from the library </param>
		/// <param name="stVersion">The device version which shall come from the library </param>
		/// <param name="stModuleId">The module identification if needed.</param>
		public void add( string stName, int iType, string stId, string stVersion, string stModuleId )
		{
			string[] args;
			string versionToStore;
			// Validates the identification. The returned version, not stVersion, is passed to the
			// command.
			Common.CheckDeviceIdentification( iType, stId, stModuleId, stVersion, out versionToStore );
			// Argument order is project handle, empty guid, "-1", type, id, version, optional
			// module id, and name, so the name always stays last. Unlike update, the module id is
			// passed without a "-M=" prefix.
			if( String.IsNullOrEmpty( stModuleId ) )
			{
				args = new string[7]
				{
					_baseObject.handle.ToString(),
					Guid.Empty.ToString(),
					"-1",
					iType.ToString(),
					stId,
					versionToStore,
					stName
				};
			}
			else
			{
				args = new string[8]
				{
					_baseObject.handle.ToString(),
					Guid.Empty.ToString(),
					"-1",
					iType.ToString(),
					stId,
					versionToStore,
					stModuleId,
					stName
				};
			}
			// The device is added by running a command identified by its guid.
			Common.ExecuteCommand( DEVICE_ADD_COMMAND_GUID, args );
		}

		#endregion

		#region Constants

		/// <summary>
		/// Command guid used to add a device.
		/// </summary>
		private static readonly Guid DEVICE_ADD_COMMAND_GUID = new Guid( "{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}" );

		#endregion
	}
}
