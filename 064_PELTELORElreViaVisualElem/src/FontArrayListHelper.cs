/*
 * Converts font descriptions to and from a five-slot ArrayList, and FontStyle to and from
 * FontStyleFlags bit sets. CreateArrayListFont writes the name, size, style flags as uint, a zero
 * byte and the ARGB color as uint. CreateFontDescription reads the list back, but only after
 * IsArrayListFontConfiguration has accepted it, and throws otherwise. A named style color is
 * flattened to its original color on the way out.
 */
using System;
using System.Collections;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualPaintCommands;

namespace PELTELOR.ElreVia.VisualElem
{
	internal static class FontFlagUtilities
	{
		/// <summary>
		/// Each known flag bit turns on its matching FontStyle, and other bits are ignored. Zero
		/// gives Regular, and Bold plus Italic flags give FontStyle.Bold | FontStyle.Italic.
		/// </summary>
		internal static FontStyle FontStyleFromFontStyleFlags(uint uiFontStyleFlags)
		{
			FontStyle result = FontStyle.Regular;
			if ((uiFontStyleFlags & (uint)FontStyleFlags.Bold) != 0)
			{
				result = result | FontStyle.Bold;
			}
			if ((uiFontStyleFlags & (uint)FontStyleFlags.Italic) != 0)
			{
				result = result | FontStyle.Italic;
			}
			if ((uiFontStyleFlags & (uint)FontStyleFlags.Underlined) != 0)
			{
				result = result | FontStyle.Underline;
			}
			if ((uiFontStyleFlags & (uint)FontStyleFlags.Strikethrough) != 0)
			{
				result = result | FontStyle.Strikeout;
			}

			return result;
		}

		/// <summary>
		/// Inverse of the mapping above, so Regular maps to no flags at all.
		/// </summary>
		internal static FontStyleFlags FontStyleFlagsFromFontStyle(FontStyle style)
		{
			FontStyleFlags flags = 0;

			if ((style & FontStyle.Bold) != 0)
			{
				flags |= FontStyleFlags.Bold;
			}
			if ((style & FontStyle.Italic) != 0)
			{
				flags |= FontStyleFlags.Italic;
			}
			if ((style & FontStyle.Strikeout) != 0)
			{
				flags |= FontStyleFlags.Strikethrough;
			}
			if ((style & FontStyle.Underline) != 0)
			{
				flags |= FontStyleFlags.Underlined;
			}

			return flags;
		}
	}

	/// <summary>
	/// Interpretes and creates ArrayLists containing font descriptions.
	/// </summary>
	internal static class FontArrayListHelper
	{
		/// <summary>
		/// A named style color is replaced by its OriginalColor, so the list keeps a fixed color
		/// rather than the style.
		/// </summary>
		private static Color RetrieveExplicitFontColor(IFontDescription font)
		{
			if (font == null)
			{
				throw new ArgumentNullException("font");
			}
			// in case of named style color original color is returned.
			if (font.Color is Color)
			{
				return (Color)font.Color;
			}
			else
			{
				System.Diagnostics.Debug.Assert(font.Color is INamedStyleColor, "font.Color is INamedStyleColor");
				INamedStyleColor colorStyle = font.Color as INamedStyleColor;
				System.Diagnostics.Debug.Assert(colorStyle != null, "color != null");
				return colorStyle.OriginalColor;
			}
		}

		/// <summary>
		/// Slot layout: [0] name, [1] size, [2] style flags, [3] a zero byte, [4] color.
		/// CreateFontDescription reads slots 0, 1, 2 and 4.
		/// </summary>
		internal static ArrayList CreateArrayListFont(IFontDescription fontDesc)
		{
			if (fontDesc == null)
			{
				throw new ArgumentNullException("fontDesc");
			}

			ArrayList result = new ArrayList(5);
			result.Add(fontDesc.Name);
			result.Add(fontDesc.Size);
			result.Add((uint)FontFlagUtilities.FontStyleFlagsFromFontStyle(fontDesc.Style));
			result.Add((byte)0);
			// The int from ToArgb is reinterpreted as uint. Opaque red, -65536 (0xFFFF0000), is
			// stored as 4294901760.
			uint color = (uint)RetrieveExplicitFontColor(fontDesc).ToArgb();
			result.Add(color);

			return result;
		}

		internal static IFontDescription CreateFontDescription(ArrayList al)
		{

			if (!IsArrayListFontConfiguration(al))
			{
				throw new ArgumentException("No valid font description", "al");
			}

			// A float size is rounded to the nearest even integer on a tie, so 10.5f becomes 10
			// and 11.5f becomes 12.
			int size;
			if (al[1] is float)
			{
				size = (int)Math.Round((float)al[1]);
			}
			else
			{
				TypeSafeInteger sizeVariant = new TypeSafeInteger(al[1]);
				size = sizeVariant.AsInt;
			}
			TypeSafeInteger styleVariant = new TypeSafeInteger(al[2]);
			TypeSafeInteger color = new TypeSafeInteger(al[4]);

			IFontDescription fontDesc = new FontDescription((string)al[0], size, FontFlagUtilities.FontStyleFromFontStyleFlags(styleVariant.AsUInt), Color.FromArgb(color.AsInt));
			return fontDesc;
		}

		/// <summary>
		/// Only the count (at least 5), a non-empty name in slot 0 and the size in slot 1 are
		/// checked. The style and color slots are not checked here.
		/// </summary>
		internal static bool IsArrayListFontConfiguration(ArrayList al)
		{
			if (al == null)
			{
				return false;
			}

			if (al.Count < 5)
			{
				return false;
			}

			string stFontName = al[0] as string;
			if (String.IsNullOrEmpty(stFontName))
			{
				return false;
			}

			// A non-numeric size is accepted only if it is a float. A numeric size must not be
			// zero.
			if (!TypeSafeInteger.IsNumeric(al[1]))
			{
				return al[1] is float;
			}

			TypeSafeInteger fontSize = new TypeSafeInteger(al[1]);
			return fontSize.AsInt != 0;
		}

	}
}
