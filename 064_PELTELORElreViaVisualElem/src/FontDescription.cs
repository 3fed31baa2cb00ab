/*
 * Holds a font's name, size, style and color as a serializable object. The color is either an
 * explicit System.Drawing.Color or a NamedStyleColor, and the Color property returns the named
 * color whenever one is set. Style and explicit color are persisted as ints through
 * SerializeFontStyle and SerializeColor. Every non-default constructor goes through Initialize,
 * which rejects a null name.
 */
using System;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElem
{
	[DebuggerDisplay("FontDescription: {_stFontName}, {_iFontSize}")]
	[Core.Objects.StorageVersion("3.4.4.0")]
	[TypeGuid("{896A5E54-96C3-433b-96D2-4F1442FEF591}")]
	public class FontDescription : GenericObject2, IFontDescription
	{
		/// <summary>
		/// Starting value of _Color, and the value the Color setter falls back to for any input
		/// that is neither a Color nor a NamedStyleColor.
		/// </summary>
		private static readonly System.Drawing.Color DEFAULT_EXPLICITCOLOR = System.Drawing.Color.Black;
		
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("FontName")]
		[Core.Objects.StorageVersion("3.4.4.0")]
		protected string _stFontName;
		/// <summary>
		/// Carries no serialization attributes of its own; it is persisted through
		/// SerializeFontStyle as an int.
		/// </summary>
		protected System.Drawing.FontStyle _fontStyle;

		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("FontSize")]
		[Core.Objects.StorageVersion("3.4.4.0")]
		protected int _iFontSize;
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("NamedColor")]
		[Core.Objects.StorageVersion("3.4.4.0")]
		protected NamedStyleColor _NamedColor;
		
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("FontStyle")]
		[Core.Objects.StorageVersion("3.4.4.0")]
		protected int SerializeFontStyle
		{
			get { return (int)_fontStyle; }
			set { _fontStyle = (FontStyle) value; }
		}

		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("ExplicitColor")]
		[Core.Objects.StorageVersion("3.4.4.0")]
		protected int SerializeColor
		{
			// ToArgb packs alpha, red, green and blue into one int. For example, Black becomes
			// -16777216 (0xFF000000). FromArgb rebuilds a color with the same ARGB values but
			// without its known-color name.
			get { return _Color.ToArgb(); }
			set { _Color = System.Drawing.Color.FromArgb(value); }
		}
		
		private System.Drawing.Color _Color = DEFAULT_EXPLICITCOLOR;

		public FontDescription()
		{
		}

		/// <summary>
		/// Initializes a new instance of the FontDescription class.
		/// </summary>
		/// <param name="stFontName">font name</param>
		/// <param name="iSize">size</param>
		/// <param name="style">font style</param>
		/// <param name="color">color</param>
		public FontDescription(string stFontName, int iSize, FontStyle style, System.Drawing.Color color)
		{
			// Size is stored as given; only the name is checked.
			Initialize(stFontName, iSize, style, color);
		}

		/// <summary>
		/// Initializes a new instance of the FontDescription class.
		/// </summary>
		/// <param name="fontDesc">template</param>
		public FontDescription(IFontDescription fontDesc)
		{
			// A NamedStyleColor from the template is stored as the same reference, because the
			// Color setter assigns it directly.
			Initialize(fontDesc.Name, fontDesc.Size, fontDesc.Style, fontDesc.Color);
		}

		/// <summary>
		/// Initializes a new instance of the FontDescription class.
		/// </summary>
		/// <param name="template">template</param>
		/// <param name="newColor">color</param>
		public FontDescription(IFontDescription template, object newColor)
		{
			Initialize(template.Name, template.Size, template.Style, newColor);
		}

		public static FontDescription DefaultFont
		{
			get
			{
				// A fresh instance is built on each access, so callers never share one object.
				return new FontDescription("Arial", 12, FontStyle.Regular, System.Drawing.Color.Black);
			}
		}

		protected void Initialize(string stFontName, int iSize, FontStyle style, object color)
		{
			if (stFontName == null)
				throw new ArgumentNullException("stFontName");
			_stFontName = stFontName;
			_iFontSize = iSize;
			_fontStyle = style;
			// Uses the Color setter so that the object is sorted into an explicit or a named
			// color.
			Color = color;
		}


		#region IFontDescription Members

		/// <summary>
		/// Name of font (Arial, etc.)
		/// </summary>
		public string Name { get { return _stFontName; } }

		/// <summary>
		/// Font style
		/// </summary>
		public System.Drawing.FontStyle Style
		{
			get { return _fontStyle; }
		}

		/// <summary>
		/// height in pixels
		/// </summary>
		public int Size
		{
			get { return _iFontSize; }
		}

		/// <summary>
		/// Color of the font
		/// </summary>
		public object Color
		{
			get
			{
				// A set named color takes precedence over _Color.
				if (_NamedColor == null)
					return _Color;
				return _NamedColor;
			}
			internal set
			{
				if (value is System.Drawing.Color)
				{
					_NamedColor = null;
					_Color = (System.Drawing.Color)value;
				}
				else if (value is NamedStyleColor)
				{
					// _Color keeps its previous explicit value here. That value is what the getter
					// returns again once a later assignment clears the named color.
					_NamedColor = (NamedStyleColor)value;
				}
				else
				{
					// Null and unrecognised types, such as a uint ARGB value, reset the color to
					// black.
					_NamedColor = null;
					_Color = DEFAULT_EXPLICITCOLOR;
				}
			}
		}


		#endregion
	}
}
