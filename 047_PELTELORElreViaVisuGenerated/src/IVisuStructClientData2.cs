/*
 * Extends IVisuStructClientData with access to a paint buffer, returned only as a generic
 * IAnyObject.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)2700)]
	public interface IVisuStructClientData2 : IVisuStructClientData
	{
		IAnyObject Get_paintbuffer();
	}
	
}
