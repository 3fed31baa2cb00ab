/*
 * Adds variants of the width and measuring calls that take an xWstring flag; the finishing call
 * has no such variant.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._17100)]
	public interface IStringApproxMeasurer2 : IStringApproxMeasurer {
		void MeasureRepresentativeCharacters2(short[] pabyCharWidths, IVisuStructClientData pCurrentClientData, bool xWstring, IGlobalContext globalContext);
		/// <summary>
		/// The flag follows the string here, but in MeasureRepresentativeCharacters2 it precedes
		/// the global context.
		/// </summary>
		char[] MeasureStringApproximately2(short[] pabyCharWidths, char[] pbyString, bool xWstring, short iBufferSize, string sFontName, short iFontHeight, long dwFontFlags, short iMaxLength, ShortWrapper iLength, ShortWrapper iCountLines, IGlobalContext globalContext);
	}
}
