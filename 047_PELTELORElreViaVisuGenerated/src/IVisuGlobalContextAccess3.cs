/*
 * Extends IVisuGlobalContextAccess2 with one more getter and setter pair, both naming the same
 * dotted path, for a boolean global about static element drawing, with the library name and
 * version passed to GlobalContextExtensionInterface.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)12000)]
	[GlobalContextExtensionInterface("VisuElemBase", "3.5.1.0")]
	public interface IVisuGlobalContextAccess3 : IVisuGlobalContextAccess2
	{
		[GenerateGetter("VisuElemBase.Visu_Globals.g_bStaticElementDrawing")]
		bool GetVisuGlobalsStaticElementDrawing();
		
		[GenerateSetter("VisuElemBase.Visu_Globals.g_bStaticElementDrawing")]
		void SetVisuGlobalsStaticElementDrawing(bool bStatic);
	}
}
