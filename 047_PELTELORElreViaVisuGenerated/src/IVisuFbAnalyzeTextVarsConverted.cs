/*
 * Lets the caller fetch a format as a character array and store effective text back, with both
 * calls taking the global context.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[ImplementExistingInterface("VisuElemBase.VisuFbAnalyzeTextVarsConverted", "3.5.1.0")]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._11600)]
	public interface IVisuFbAnalyzeTextVarsConverted {
		char[] Getpstformat(IGlobalContext globalContext);
		void Seteffectivetext(char[] psttext, IGlobalContext GlobalContext);
	}
}
