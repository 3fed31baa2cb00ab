using System;

namespace PELTELOR.ElreVia.VisuGenerated
{
	/// <summary>
	/// The font style bits as generated visualization code receives them (Utilities.FontStyleFlagsFromFontStyle).
	/// </summary>
	[Flags]
	internal enum FontStyleFlags : ushort
	{
		Italic = 0x0001,
		Bold = 0x0002,
		Underline = 0x0004,
		StrikeOut = 0x0008
	}
}
