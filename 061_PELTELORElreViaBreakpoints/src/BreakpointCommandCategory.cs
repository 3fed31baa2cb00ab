/*
 * Defines the menu category that the breakpoint commands report as their Category. It supplies
 * localized text and a Guid read back from its own attribute.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.Breakpoints
{
	#region << BreakpointCommandCategory >>
	[TypeGuidAttribute("{E35DE37D-BA0A-4096-BD8D-77E39CDF85BC}")]
	public class BreakpointCommandCategory : ICommandCategory	
	{
		#region "ICommandCategory"
		public string	Text		{ get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BreakpointCommandCategoryText"); } }
		public string	Description { get { return SystemInstances.Engine.ResourceManager.GetString(typeof (Strings),"BreakpointCommandCategoryDescription"); } }
		#endregion

		#region "static methods"
		/// <summary>
		/// provides the type guid of the breakpoint command category
		/// </summary>
		/// <returns>
		/// category type guid
		/// </returns>
		public static Guid TypeGuid
		{
			// Reads the TypeGuid attribute by reflection on each access. Indexing [0] relies on
			// the attribute placed on this class, so removing it makes this getter throw.
			get { return ((TypeGuidAttribute)typeof(BreakpointCommandCategory)
				.GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
		}
		#endregion
	}
	#endregion
}
