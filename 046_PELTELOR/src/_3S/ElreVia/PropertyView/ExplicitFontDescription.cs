/*
 * Captures a System.Drawing font and a color as a fixed font description. The name and style are
 * copied, and the point size is converted to whole pixels once, at construction.
 */
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.PropertyView
{
	/// <summary>
	/// Font description for the bitfieldpropertyeditor.
	/// </summary>
	internal class ExplicitFontDescription : PELTELOR.ElreVia.VisualElem.IFontDescription
	{
		public ExplicitFontDescription(System.Drawing.Font font, System.Drawing.Color color)
		{
			if (font == null)
				throw new ArgumentNullException("font");

			_stFontName	= font.Name;
			_style		= font.Style;
			// The int cast drops any fractional part of the converted pixel size instead of
			// rounding it.
			_sizeInPx	= (int)Utilities.FontSizePt2Px(font.SizeInPoints);
			_color		= color;
		}

		#region IFontDescription Members

		public string Name
		{
			get { return _stFontName; }
		}

		public FontStyle Style
		{
			get { return _style; }
		}

		public int Size
		{
			get { return _sizeInPx; }
		}

		public object Color
		{
			get { return _color; }
		}

		#endregion
        private string _stFontName;
        private FontStyle _style;
        private int _sizeInPx;
        private Color _color;
	}
}
