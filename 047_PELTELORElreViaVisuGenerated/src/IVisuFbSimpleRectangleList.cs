/*
 * Declares one bool-returning method, Addinfinite, that takes the global context;
 * IVisuStructGlobalClientData2.Get_currentupdaterects returns objects of this type.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)3000)]
	public interface IVisuFbSimpleRectangleList
	{
		bool Addinfinite(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
	}
}
