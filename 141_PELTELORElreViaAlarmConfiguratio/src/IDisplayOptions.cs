/*
 * How an alarm is shown: font name, size, style and color, background and transparent colors as
 * INullableColor, a bitmap ID and a transparency flag.
 */
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public interface IDisplayOptions
	{
		string FontName { get; set; }
		float FontSize { get; set; }
		FontStyleFlags Style { get; set; }
		Color FontColor { get; set; }
		INullableColor BackgroundColor { get; set; }
		string BitmapID { get; set; }
		bool Transparent { get; set; }
		INullableColor TransparentColor { get; set; }
	}
}
