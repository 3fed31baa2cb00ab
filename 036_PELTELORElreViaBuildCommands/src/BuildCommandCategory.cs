/*
 * A command category identified by the TypeGuid attribute on its class, whose text and description
 * are fetched from the engine's resource manager, keyed by the Strings type, on every access.
 */
using System;
using System.ComponentModel;

namespace PELTELOR.ElreVia.BuildCommands
{
	#region BuildCommandCategory
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{414200CE-C35B-4217-93A1-2D86F73732B0}")]
	public class BuildCommandCategory : PELTELOR.ElreVia.Core.Commands.ICommandCategory
	{
		/// <summary>
		/// Reads the attribute by reflection; index 0 requires the attribute to stay on this class.
		/// </summary>
		public static Guid Guid { get { return ((PELTELOR.ElreVia.Core.Components.TypeGuidAttribute)(typeof(BuildCommandCategory).GetCustomAttributes(typeof(PELTELOR.ElreVia.Core.Components.TypeGuidAttribute), false)[0])).Guid; } }

		#region ICommandCategory Members
		public string Description
		{
			get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BuildCategory_Description"); }
		}

		public string Text
		{
			get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BuildCategory_Text"); }
		}
		#endregion
	}
	#endregion
}
