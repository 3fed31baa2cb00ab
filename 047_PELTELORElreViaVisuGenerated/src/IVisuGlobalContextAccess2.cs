/*
 * Extends IVisuGlobalContextAccess, keeping all its getters, with paired getters and setters for
 * three library globals: two boolean flags and a text-properties object. Within each pair,
 * GenerateGetter and GenerateSetter name the same dotted path. The library name and a version
 * string are passed to GlobalContextExtensionInterface.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)5800)]
	[GlobalContextExtensionInterface("VisuElemBase", "3.4.0.0")]
	public interface IVisuGlobalContextAccess2 : IVisuGlobalContextAccess
	{
		[GenerateGetter("VisuElemBase.Visu_Globals.g_bVisualizationOnline")]
		bool GetVisuGlobalsVisualizationOnline();
		
		[GenerateSetter("VisuElemBase.Visu_Globals.g_bVisualizationOnline")]
		void SetVisuGlobalsVisualizationOnline(bool bOnline);

		[GenerateGetter("VisuElemBase.Visu_Globals.g_bWString")]
		bool GetVisuGlobalsbWString();
		
		[GenerateSetter("VisuElemBase.Visu_Globals.g_bWString")]
		void SetVisuGlobalsbWString(bool bUseWstring);

		/// <summary>
		/// Text properties travel as an interface object; CreateIVisuStructTextProperties on the
		/// object factory builds one to pass to the setter.
		/// </summary>
		[GenerateGetter("VisuElemBase.Visu_Globals.VisuDummyTextProperties")]
		IVisuStructTextProperties GetVisuDummyTextProperties();
		
		[GenerateSetter("VisuElemBase.Visu_Globals.VisuDummyTextProperties")]
		void SetVisuDummyTextProperties(IVisuStructTextProperties newTextProperties);

	}
}
