/*
 * Extends IVisu_InputChecks with a maximum length returned as a 32-bit int.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;

	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)4000)]
	public interface IVisu_InputChecks2 : IVisu_InputChecks
	{
		int Get_dimaxlen();
	}
}
