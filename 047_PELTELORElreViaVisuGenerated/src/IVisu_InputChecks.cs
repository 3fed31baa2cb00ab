/*
 * Input check data exposing the minimum and maximum as char arrays rather than numbers.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)3900)]
	public interface IVisu_InputChecks
	{
		char[] Get_pmin();
		char[] Get_pmax();
	}

}
