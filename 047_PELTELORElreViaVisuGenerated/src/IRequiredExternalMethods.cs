/*
 * Gathers external calls: dynamic text lookup and language change, printing variables or reals
 * into character buffers, conditional value writes, error texts and dialog access.
 */
using ConvertedIECCode = PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._5400)]
	public interface IRequiredExternalMethods {
		string DynamicTextGetTextW(char[] pstTextList, char[] pstTextIndex);

		string DynamicTextGetDefaultTextW(char[] pstTextList, char[] pstTextIndex);

		bool DynamicTextChangeLanguage(string stLanguage);

		char[] Visu_FctPrintfForVisuStringConverted(char[] pFormat, IVisuOnlineVariable pVariable, ConvertedIECCode.IGlobalContext globalContext);

		/// <summary>
		/// Returns a short status rather than a bool, and takes the input check parameters along
		/// with the text to write.
		/// </summary>
		short Visu_FctWriteValueIfValidConverted(string pstToWrite, IVisuOnlineVariable pVariable, IVisu_InputChecks pChecks, ConvertedIECCode.IGlobalContext globalContext);

		string Visu_FctAnyToStringConverted(IVisuOnlineVariable pVariable, ConvertedIECCode.IGlobalContext globalContext);

		char[] Visu_FctBufferPrintfRealConverted(char[] pstFormat, float rVar);

		char[] Visu_FctGetErrorTextConverted(long dwErrorCode);

		IDialogInterface Visu_FctGetDialogInterfaceConverted(IVisualisationDialogIEC dialog);
	}
}
