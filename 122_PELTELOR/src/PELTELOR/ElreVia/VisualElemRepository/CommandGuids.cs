using System;

using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Category IDs for the commands in this plugin.
	/// </summary>
	abstract class CommandGuids
	{
		/// <summary>
		/// Installation command category.
		/// </summary>
		public static readonly Guid InstallationCommandCategory = new Guid("{5D307819-752A-4ea4-BCAC-D96D23491133}");
	
		/// <summary>
		/// Visual command category.
		/// </summary>
		public static readonly Guid VisualCommandCategory = new Guid("{A1E02DE2-F18A-4EA4-B2DC-56537264BC62}");
	}
}
