/*
 * Approximates text size from a table of character widths, which is passed to three calls: with
 * client data, with an event returning bool, and when measuring a string.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._16500)]
	public interface IStringApproxMeasurer {
		void MeasureRepresentativeCharacters(short[] pabyCharWidths, IVisuStructClientData pCurrentClientData, IGlobalContext globalContext);

		bool FinishMeasureRepresentativeCharacters(short[] pabyCharWidths, IVisuStructEvent pEvent, IGlobalContext globalContext);

		/// <summary>
		/// Length and line count come back through the ShortWrapper arguments, alongside the
		/// returned char array.
		/// </summary>
		char[] MeasureStringApproximately(short[] pabyCharWidths, char[] pbyString, short iBufferSize, string sFontName, short iFontHeight, long dwFontFlags, short iMaxLength, ShortWrapper iLength, ShortWrapper iCountLines, IGlobalContext globalContext);
	}
}
