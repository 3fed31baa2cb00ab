/*
 * Extends IVisuGlobalContextProxy3 with a second background-drawing call. Its parameters match
 * Visu_FctHandleVisuDrawBackground in IVisuGlobalContextProxy, plus one bool, xTopLevelVisu,
 * placed just before the global context.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)16600)]
	[GlobalContextExtensionInterface("VisuElemBase", "3.5.2.0")]
	public interface IVisuGlobalContextProxy4 : IVisuGlobalContextProxy3
	{
		[Publish("VisuElemBase.Visu_FctHandleVisuDrawBackground2")]
		bool Visu_FctHandleVisuDrawBackground2(IVisuStructClientData pClientData, IVisualisationIEC visu, string stBmp , IVisuStructPoint ptbmpsize, long dwBmpFlags, long dwBgColor, BoolWrapper pDrawBackground, bool xTopLevelVisu, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);	
	}
}
