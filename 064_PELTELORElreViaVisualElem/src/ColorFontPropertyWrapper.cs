using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualStyles;


namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Provides a wrapper from a ColorFontView object to an array list object.
	/// The ArrayList always contains the font name, font size, font attributes, char set and font 
	/// color in the declared order.
	/// An instance of type IVisualTargetFonts may be passed as tag to the constructor
	/// to map target font names to windows font names.
	/// </summary>
	public class ColorFontPropertyWrapper : IPropertyViewObjectWrapper
	{
		ArrayList _objectList = null;
		ColorFontView _colorFont = null;
		IVisualTargetFonts _fonts = null;

		/// <summary>
		/// Create a ColorFontWrapper
		/// </summary>
		/// <param name="objectList">The object list</param>
		/// <param name="tag">The target fonts or null</param>
		public ColorFontPropertyWrapper(ArrayList objectList, object tag)
		{
			// Any exception is only asserted in debug builds; in release builds the wrapper stays
			// with a null standard object.
			try
			{
				System.Diagnostics.Debug.Assert( objectList.Count == 5 );
				if(tag != null)
				{
					_fonts = (IVisualTargetFonts)tag;
				}
				_objectList = objectList;
				_colorFont = (ColorFontView)ConvertToStandardObject(_objectList);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.Assert(false, ex.Message);
			}
		}

		/// <summary>
		/// Converts the IPropertyViewObjectWrapper ArrayListObject into a specified
		/// standard dotnet standard object. 
		/// </summary>
		/// <param name="arrayObject">The ArrayList that should be converted into a standard object.</param>
		/// <returns>The converted standard object </returns>
		public object ConvertToStandardObject(ArrayList arrayObject)
		{
			// A single IFontDescription entry is taken as a complete font. Its name serves as both
			// target and Windows name, a named style color is reduced to its original color, and
			// the size is in pixels.
			if(arrayObject.Count == 1 && arrayObject[0] is IFontDescription)
			{
				IFontDescription fd = arrayObject[0] as IFontDescription;
				Color fdColor = fd.Color is Color ? (Color)fd.Color : ((INamedStyleColor)fd.Color).OriginalColor;
				ColorFontView cfvNew = new ColorFontView(fdColor, new Font(fd.Name, (float)fd.Size, fd.Style, GraphicsUnit.Pixel));
				cfvNew.FontName = cfvNew.WindowsFontName = fd.Name;
				return cfvNew;
			}

			// Any count other than 5 leaves every field null here, so the result is the default
			// font: Arial, 11 px, regular, charset 0, black.
			object oFontName = null, oFontSize = null, oFontStyle = null, oCharSet = null, oColor = null;
			if (arrayObject.Count == 5)
			{
				oFontName = arrayObject[0];
				oFontSize = arrayObject[1];
				oFontStyle = arrayObject[2];
				oCharSet = arrayObject[3];
				oColor = arrayObject[4];
			}

			string strTargetName = "Arial";

			// Get the target name and search font list for windows name
			if (oFontName != null)
			{
				strTargetName = (string)oFontName;
				if (strTargetName.Length == 0)
				{
					strTargetName = "Arial";
				}
			}

			float nSize = 11.0f;
			if (oFontSize != null)
			{
				if (oFontSize is Single)
				{
					nSize = (float)oFontSize;
				}
				else
				{
					// Non-float sizes pass through TypeSafeInteger and lose any fraction.
					TypeSafeInteger typeSafeInteger = new TypeSafeInteger(oFontSize);
					int nTemp = typeSafeInteger.AsInt;
					nSize = nTemp;
				}

				// Font rejects non-positive sizes, so zero, negatives and anything up to 0.5 fall
				// back to 11 px.
				if (nSize <= 0.5)
				{
					nSize = 11.0f;
				}
			}

			uint nBitflag = 0;
			if (oFontStyle != null)
			{
				// This is an unboxing cast, so the entry must be a boxed uint; any other type
				// throws InvalidCastException. ConvertToArrayObject writes it as uint for this
				// reason.
				nBitflag = (uint)oFontStyle;
			}

			FontStyle style = FontFlagUtilities.FontStyleFromFontStyleFlags(nBitflag);    


			byte nCharSet = 0;
			if (oCharSet != null)
			{
				TypeSafeInteger typeSafeInteger = new TypeSafeInteger(oCharSet);
				nCharSet = typeSafeInteger.AsByte;
			}

			Color color = Color.Black;
			if (oColor != null)
			{
				TypeSafeInteger typeSafeInteger = new TypeSafeInteger(oColor);
				// The color is stored as a signed ARGB int; for example, opaque black is
				// -16777216.
				color = Color.FromArgb(typeSafeInteger.AsInt);
			}

			string strWindowsName = strTargetName;
			if (_fonts != null)
			{
				// There is no break, so the last matching target font wins. An unmatched name is
				// used unchanged as the Windows name.
				foreach (IVisualTargetFont font in _fonts.TargetFonts)
				{
					if (font.FontName.Equals(strTargetName))
					{
						strWindowsName = font.WindowsMatchingFontName;
					}
				}
			}

			Font font1 = new Font(strWindowsName, nSize, style, GraphicsUnit.Pixel, nCharSet);

			ColorFontView colorFont = new ColorFontView(color, font1);
			colorFont.FontName = strTargetName;
			colorFont.WindowsFontName = strWindowsName;
			return colorFont;
		}
    
		/// <summary>
		/// Convert a standard object to an array list object.
		/// </summary>
		/// <param name="standardObject">The standardobject</param>
		/// <returns>The wrapped array list object</returns>
		public ArrayList ConvertToArrayObject(object standardObject)
		{
			ColorFontView colorFont = (ColorFontView)standardObject;
			ArrayList retVal = new ArrayList();

			Font font = colorFont.Font;
			// The target name is stored, not the Windows name, so the font mapping is applied
			// again when the list is read back.
			retVal.Add(colorFont.FontName);
			retVal.Add(font.Size); 
			// Style bits are italic 1, bold 2, underline 4 and strikeout 8; bold italic gives 3.
			ushort nStyle = 0;
			if (font.Italic) nStyle |= 1; // italic
			if (font.Bold) nStyle |= 2; // bold
			if (font.Underline) nStyle |= 4; // underline
			if (font.Strikeout) nStyle |= 8; // strikeout
			retVal.Add((uint)nStyle);
			retVal.Add(font.GdiCharSet);

			retVal.Add(colorFont.Color.ToArgb());
			return retVal;
		}
    
		/// <summary>
		/// The underlaying ArrayList
		/// </summary>
		public ArrayList ArrayListObject
		{
			set
			{
				_objectList = value;
				// A six-entry list passes this assertion, but ConvertToStandardObject reads only
				// counts of 5, so such a list yields the default font.
				System.Diagnostics.Debug.Assert(_objectList.Count == 5 || _objectList.Count == 6);
				_colorFont = (ColorFontView)ConvertToStandardObject(_objectList);
			}
			get
			{
				return _objectList;
			}
		}
    
		/// <summary>
		/// The local standard object
		/// </summary>
		public object StandardObject
		{
			set
			{
				_colorFont = (ColorFontView)value;
				_objectList = ConvertToArrayObject(_colorFont);
			}
			get
			{
				return _colorFont;
			}
		}
	}
}
