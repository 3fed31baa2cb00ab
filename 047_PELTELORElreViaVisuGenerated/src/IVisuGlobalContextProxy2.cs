/*
 * Extends IVisuGlobalContextProxy with one published call that takes two long checksum values and
 * returns a long, with the library name and version passed to GlobalContextExtensionInterface.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)9200)]
	[GlobalContextExtensionInterface("VisuElemBase", "3.4.3.0")]
	public interface IVisuGlobalContextProxy2 : IVisuGlobalContextProxy
	{
		[Publish("VisuElemBase.VisuFctAddChecksum")]
		long VisuFctAddChecksum(long cs1, long cs2, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
	}

}
