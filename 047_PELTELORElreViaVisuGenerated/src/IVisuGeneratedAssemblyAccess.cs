/*
 * Gives access to a visualization instance, built from a string-keyed parameter map, and to an
 * element object factory through a read-only property.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using System.Collections.Generic;
	
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)4700)]
	public interface IVisuGeneratedAssemblyAccess
	{
		IGeneratedVisualizationInstance CreateVisualizationInstance(Dictionary<string, object> dictParams);
		
		IGeneratedElementObjectFactory ElementFactory
		{
			get;
		}
	}
}
