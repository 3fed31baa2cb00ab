using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Helper class
	/// </summary>
	internal abstract class FontCommandHelper
	{
		// textformat flags
		/// <summary>
		/// Different defines for text alignment.
		/// </summary>
		public enum HorizontalAlignmentFlags : ushort
		{
			/// <summary>
			/// Left align
			/// </summary>
			Left	  = 0x0000, /* left align */

			/// <summary>
			/// Center align
			/// </summary>
			Center    = 0x0001, 

			/// <summary>
			/// Right align
			/// </summary>
			Right	  = 0x0002
		};

		/// <summary>
		/// Different defines for text alignment.
		/// </summary>
		public enum VerticalAlignmentFlags: ushort
		{
			/// <summary>
			/// Top align
			/// </summary>
			Top		  = 0x0000,  
			
			/// <summary>
			/// Center align
			/// </summary>
			Center    = 0x0004,  

			/// <summary>
			/// Bottom align
			/// </summary>
			Bottom    = 0x0008,  
		};

		/// <summary>
		/// Get the fontstyle specified by the style flags
		/// </summary>
		/// <param name="dwFlags">Flags as dword</param>
		/// <returns>Fontstyle</returns>
		public static FontStyle GetFontFlags(uint dwFlags)
		{
			return TextPropertiesService.DetermineFontStyleStatic(dwFlags);
		}

		/// <summary>
		/// Convert alignment to horizontalAlignment.
		/// </summary>
		/// <param name="usAlign">Aligment</param>
		/// <returns>Horzontalalignment</returns>
		public static HorizontalAlignment GetTextAlignment(ushort usAlign)
		{
			if ((usAlign & (ushort)HorizontalAlignmentFlags.Right) != 0x0)
			{
				return HorizontalAlignment.Right;
			}
			else if ((usAlign & (ushort)HorizontalAlignmentFlags.Center) != 0x0)
			{
				return HorizontalAlignment.Center;
			}

			// Linksbündig ist die Ausrichtung, bei der fross linke seite des rect ende des textes ist
			return HorizontalAlignment.Left;
		}
	}
}
