/*
 * Gives the trace command category its menu text and description, and exposes the GUID declared in
 * its TypeGuid attribute as a static property.
 */
using System;


using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;


namespace PELTELOR.ElreVia.Trace
{
	[TypeGuid("{935C8124-71B3-4956-AC90-0A9B2624DCB6}")]
	public class TraceCommandCategory : ICommandCategory
	{
		#region ICommandCategory Members

		public string Description
		{
			get { return Strings.Trace; }
		}

		public string Text
		{
			get { return Strings.TraceMenu; }
		}

		#endregion

		public static Guid TypeGuid
		{
			get { return TypeGuidAttribute.FromType(typeof(TraceCommandCategory)).Guid; }
		}
	}
}
